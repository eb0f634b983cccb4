/*
 * Loads a word list from a file or byte buffer, unzipping it when asked, into one static set. The
 * text is read as UTF-8 and split on CR and LF with empty entries dropped, so CRLF line endings
 * and blank lines add no empty words. Each load clears the set under a lock, so the new list
 * replaces the old one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using pure.refactor.serialize;
using pure.utils.fileTools;

namespace pure.cpp
{
    public static class CppSensitive
    {
        private static readonly HashSet<string> s_words = new HashSet<string>();

        public static void Load(string file, bool zip)
        {
            if (FileTools.ReadFile(file, out var buffer)) Load(buffer, zip);
        }

        public static void Load(byte[] buffer, bool zip)
        {
            if (buffer == null) return;
            if (zip) buffer = buffer.UnZip();
            lock (s_words)
            {
                s_words.Clear();
                foreach (var w in Encoding.UTF8.GetString(buffer).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    s_words.Add(w);
                }
            }
        }
    }
}
