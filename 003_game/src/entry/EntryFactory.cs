/*
 * Hands out the app-flavoured entry objects: the starter, a reloader for a given version and Lua
 * arguments, and the login task source.
 */
using pure.assetdb;
using pure.utils.json;

namespace game.entry
{
    public static class EntryFactory
    {
        public static IEntryStart GetStarter()
        {
            return new AppEntryStarter();
        }

        public static IEntryReloader GetReloader(in VersionData vd,JsonNode args)
        {
            return new AppEntryReloader(in vd, args);
        }

        internal static IEntryLoginTaskSource GetLoginTask() => new LoginStep_App();
    }
}
