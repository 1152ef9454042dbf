/*
 * Confirms a TCP connection by watching the local OpenVPN log grow. LogFileBackUp copies
 * openvpn0.log into the temp folder; CheckLogFile later copies the live log again and looks for a
 * connection line in the text added since. LogFileBackUp must run before CheckLogFile for the same
 * index. CheckLogFile deletes both temp copies, so each backup serves one check. Both methods act
 * only for index 0 and return true for any other index.
 */
using AssistTool.src.Common;
using System;
using System.IO;

namespace AssistTool.src.Command
{
    class OpenVPNChecker
    {
        public static bool LogFileBackUp(int fileIndex)
        {
            // Log backup first port number
            if(fileIndex != 0)
            {
                return true;
            }

            try
            {
                // Overwrites any earlier backup, so the comparison starts from the log as it is
                // now.
                System.IO.File.Copy(Properties.Resources.OpenVPNLogDirectoryPath + "openvpn" + fileIndex.ToString() + ".log", System.IO.Path.GetTempPath() + "openvpn_backup" + fileIndex.ToString() + ".log", true);
            }
            catch(Exception ex)
            {
                Logger.Error("copy openVpnLogFile Exception. msg:" + ex.Message);
                return false;
            }
            return true;
        }

        public static bool CheckLogFile(int fileIndex)
        {
            // Log backup first port number
            if (fileIndex != 0)
            {
                return true;
            }

            string backupFilePath = System.IO.Path.GetTempPath() + "openvpn_backup" + fileIndex.ToString() + ".log";
            string newFilePath = System.IO.Path.GetTempPath() + "openvpn_new" + fileIndex.ToString() + ".log";
            try
            {
                // The live log is copied rather than read directly, and that copy is what gets
                // compared with the backup.
                System.IO.File.Copy(Properties.Resources.OpenVPNLogDirectoryPath + "openvpn" + fileIndex.ToString() + ".log", newFilePath, true);
                using (System.IO.StreamReader backupFile = new System.IO.StreamReader(backupFilePath)) {
                    using (System.IO.StreamReader newFile = new System.IO.StreamReader(newFilePath))
                    {
                        string backupText = backupFile.ReadToEnd();
                        string newText = newFile.ReadToEnd();
                        // A log that did not grow, or that shrank, has no new entries and fails
                        // the check.
                        if (newText.Length - backupText.Length <= 0)
                        {
                            Logger.Error("openvpn logfile size is no difference.");
                            return false;
                        }
                        // Only the tail beyond the backup's length is searched. For example, a
                        // 1000-character backup and a 1200-character new copy leave the last 200
                        // characters.
                        newText = newText.Substring(backupText.Length);

                        if (newText.IndexOf("TCP connection established") < 0)
                        { 
                                Logger.Error("openvpn logfile not found connection log.");
                                return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing backup or live log throws here and counts as no connection.
                Logger.Error("check openVpnLogFile Exception. msg:" + ex.Message);
                return false;
            }
            finally
            {
                // The deletes run on every path, and a failed delete is only logged, so it never
                // changes the returned result.
                try
                { 
                    System.IO.File.Delete(backupFilePath);
                    System.IO.File.Delete(newFilePath);
                }
                catch (Exception ex)
                {
                    Logger.Error("check openVpnLogFile delete failed. msg:" + ex.Message);
                }
            }
            return true;
        }
    }
}
