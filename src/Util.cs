/*
 * Static file helpers that join the directory and file name with "/". The text reader and writer
 * turn a failure to open the file into an exception naming it; errors during the read or write
 * itself pass through. The byte overload creates or overwrites the file with the first bytes
 * entries of the array.
 */
using System;
using System.Linq;
using System.IO;
using Plato;

namespace Grace {
    public class Util {

        public static string ReadFile(string directory, string filename) {
            TextReader tr;
            try {
                tr = new StreamReader(directory + "/" + filename);
            }
            catch (Exception) {
                throw new Exception("Couldn't read from '" + filename + "'.");
            }
            string s = tr.ReadToEnd();
            tr.Close();

            return s;
        }



        public static void WriteFile(string directory, string filename, string data) {
            TextWriter tw;
            try {
                tw = new StreamWriter(directory + "/" + filename);
            }
            catch (Exception) {
                throw new Exception("Couldn't write to '" + directory + "/" + filename + "'.");
            }

            tw.Write(data);
            tw.Close();
        }

        public static void WriteFile(string directory, string filename, byte[] data, int bytes) {
            FileStream stream = new FileStream(directory + "/" + filename, FileMode.Create, FileAccess.ReadWrite);
            BinaryWriter tw = new BinaryWriter(stream);
            tw.Write(data, 0, bytes);
            tw.Close();
            stream.Close();
        }
    }
}
