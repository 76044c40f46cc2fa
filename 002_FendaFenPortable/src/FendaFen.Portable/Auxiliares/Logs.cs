/*
 * Appends timestamped entries to one text file in the local application data folder, and writes to
 * the console if a write fails. createLog recreates that file empty and writes a first entry;
 * Write opens, appends to and closes the file for each message.
 */
using System;
using System.IO;
using Xamarin.Essentials;

namespace FendaFen.Portable.Auxiliares {
    public class Logs {
        string m_exePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);


        public void createLog(String nombre, String mensaje) {
            // Only the folder of the path built from nombre is created; the file written is always
            // logDorteNix.txt.
            EnsureDirectoryExists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/" + nombre + ".txt");
            // CreateText empties any existing log, so each createLog call starts it over.
            StreamWriter log = File.CreateText(m_exePath + "/logDorteNix.txt");
            log.Dispose();
            Write("init", mensaje);
        }

        public void Write(String type, String logMessage) {
            Console.WriteLine("#########################      " + m_exePath);
            try {
                StreamWriter w = File.AppendText(m_exePath + "/logDorteNix.txt");
                WriteLog(logMessage, w);
                w.Close();
            } catch (Exception e) {
                System.Console.WriteLine(e.Message);
            }

        }
        public void WriteLog(String logMessage, TextWriter txtWriter) {
            try {
                txtWriter.Write("\r\nLog Entry : ");
                // Time, then date, in the current culture's long formats.
                txtWriter.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                txtWriter.WriteLine("  :");
                txtWriter.WriteLine("  :{0}", logMessage);
                txtWriter.WriteLine("-------------------------------");
            } catch (Exception e) {
                System.Console.WriteLine(e.Message);
            }
        }
        static void EnsureDirectoryExists(String filePath) {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Directory.Exists) {
                Directory.CreateDirectory(fi.DirectoryName);
            }
        }
    }
}
