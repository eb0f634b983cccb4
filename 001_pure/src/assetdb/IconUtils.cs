/*
 * Looks up icons in the Icon sheet of the global AssetDB, using FileTools.GetFileName of the given
 * string as the key. It returns the icon's file and type, or its width and height. A miss gives an
 * empty file with IconType.Image, or a size of zero by zero.
 */
using pure.database;
using pure.lua;
using pure.utils.debug;
using pure.utils.fileTools;
using UnityEngine;

namespace pure.assetdb
{
    public static class IconUtils
    {
        [LuaNameSpace]
        public static bool Contains(string icon)
        {
            // Both outputs are discarded, and only whether a match exists is returned.
            return TryGet(icon, out _, out _);
        }

        public static bool TryGet(string icon, out string file, out IconType type)
        {
            return search_in_assetdb(icon, out file, out type);
        }

        public static void TryGetIconSize(string icon, out float x, out float y)
        {
            getsize_by_assetdb(icon, out x, out y);
        }

        private static bool search_in_assetdb(string icon, out string file, out IconType type)
        {
            string   engName = FileTools.GetFileName(icon);
            Asset_Icon a = AssetDB.instance.SelectOne<Asset_Icon>(AssetType.Icon, engName);
            if (a != null)
            {
                file = a.file;
                type = a.iconType;
                return true;
            }

            // These are the defaults callers see when no icon is found.
            file = string.Empty;
            type = IconType.Image;
            return false;
        }

        private static void getsize_by_assetdb(string icon, out float w, out float h)
        {
            // Uses the file-name part of icon as the key, as TryGet does.
            Asset_Icon icon1 = AssetDB.instance.SelectOne<Asset_Icon>(AssetType.Icon, FileTools.GetFileName(icon));
            if (icon1 != null)
            {
                w = icon1.width;
                h = icon1.height;
                return;
            }

            w = 0;
            h = 0;
        }
    }
}
