/*
 * Enums for a property's source (Host, Self, Target, Hero), for whether a value is fixed or a
 * percentage, and for a comparison operator. Each comparison case carries a Description holding
 * its symbol, so reading that attribute yields, for example, "<=" for LessEqual.
 */
namespace pure.utils.enumeration
{
    public enum PropertySource
    {
        Host,
        Self,
        Target,
        Hero
    }
    
    public enum ValueMethod {
        Fix,
        Percent
    }
    
    public enum ValueCompareType {
        
        [System.ComponentModel.Description("<")] Less,
        [System.ComponentModel.Description("<=")] LessEqual,
        [System.ComponentModel.Description("==")] Equal,
        [System.ComponentModel.Description(">=")] GreatEqual,
        [System.ComponentModel.Description(">")] Great,
        [System.ComponentModel.Description("!=")] NotEqual
    }
}
