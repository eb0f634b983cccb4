/*
 * Declares ConfigData and ProtoVersion as empty, unsealed subclasses of pure.database base
 * classes.
 */
namespace mono.data.configure
{
    public class ConfigData : pure.database.ConfigureData_Dll
    {
        
    }

    public class ProtoVersion : pure.database.ProtoVerion_Dll
    {
        
    }
}
