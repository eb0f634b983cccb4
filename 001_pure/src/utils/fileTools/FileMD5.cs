/*
 * Computes a file's MD5 by reading it in 4096-byte blocks while tracking progress: total is set to
 * the file length and done grows by each read, so done/total gives the fraction hashed. isDone
 * becomes true when hashing finishes or the file is missing; error is set only for a missing file.
 * Calculate turns the digest into a hex string or returns empty, and CalcHash converts the raw
 * bytes to HashCode through an explicit cast.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using pure.utils.debug;
using pure.utils.mathTools;
using UnityEngine;


namespace pure.utils.fileTools
{
    public class FileMD5
    {
        private readonly string _file;

        public bool isDone { get; private set; }
        public bool error { get; private set; }
        public long done { get; private set; }
        public long total { get; private set; }

        public FileMD5(string file)
        {
            this._file = file;
        }

        public string Calculate()
        {
            var bt = hash_file();

            if (bt != null)
            {
                // A fresh builder keeps this result independent of FileHash's shared static one.
                return FileHash.hash_to_string(bt, new StringBuilder());
            }

            return string.Empty;
        }
        

        /// <summary>
        /// Each call rereads the whole file and restarts done at 0.
        /// </summary>
        private byte[] hash_file(){
            if (!File.Exists(_file))
            {
                this.isDone = true;
                this.error = true;
                GlobalLogger.Error($"{_file} not exit");
                return null;
            }

            var data = new byte[4096];
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream stream = new FileStream(_file, FileMode.Open, FileAccess.Read))
                {
                    total = stream.Length;
                    done = 0;
                    stream.Seek(0, SeekOrigin.Begin);
                    while (true)
                    {
                        var actual = stream.Read(data, 0, data.Length);
                        if (actual == 0)
                            break;
                        // Only the bytes actually read are added, so a short final read, such as
                        // 1000 of 4096, is hashed correctly.
                        md5.TransformBlock(data, 0, actual, null, 0);
                        done += actual;
                    }

                    // An empty final block completes the digest, which makes md5.Hash readable.
                    md5.TransformFinalBlock(data, 0, 0);
                    this.isDone = true;
                    return md5.Hash;
                }
            }
        }
        public HashCode CalcHash(){
            var b = hash_file();
            if (b == null)
                return default(HashCode);
            
            return (HashCode)b;
        }
    }
}
