/*
 * Kinds of spoken content: quest title, quest content, bubble text and panel text. Each has a
 * Description attribute for display.
 */
using System.ComponentModel;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            public enum SpeakContentType
            {
                [Description("咨询名称")] QuestTitle,
                [Description("咨询内容")] QuestContent,
                [Description("气泡内容")] BubbleContent,
                [Description("面板内容")] PanelContent,
            }
        }
    }
}
