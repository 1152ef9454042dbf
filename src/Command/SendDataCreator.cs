/*
 * Builds the port-to-token map sent to the check server: one random hex token for each of
 * portCount consecutive ports starting at startPortNum. For example, a start of 50000 and a count
 * of 2 give the keys 50000 and 50001. Ports never repeat, so Add cannot hit a duplicate key, and a
 * count of zero or less yields an empty map.
 */
using AssistTool.src.Common;
using System;
using System.Collections.Generic;

namespace AssistTool.src.Command
{
    class SendDataCreator
    {
        public static Dictionary<int, string> createSendData(int startPortNum, int portCount)
        {
            Logger.Info("createSendData. startPortNum:" + startPortNum.ToString() + ", portCount:" + portCount.ToString());
            var sendDataArray = new Dictionary<int, string>();

            for (int i = 0; i < portCount; i++)
            {
                var sendWord = CreateHashData();
                var sendPort = startPortNum + i;
                sendDataArray.Add(sendPort, sendWord);
            }

            return sendDataArray;
        }

        // Not guaranteed Hash value uniqueness.
        private static string CreateHashData()
        {
            // A new GUID is hashed with HMACSHA256, whose parameterless constructor picks a random
            // key. The 32-byte result becomes 64 lowercase hex characters.
            string hashValue = System.Guid.NewGuid().ToString("N");

            byte[] source = System.Text.Encoding.UTF8.GetBytes(hashValue);
            byte[] hash;

            using (var sha256 = new System.Security.Cryptography.HMACSHA256())
            {
                //ハッシュ値を求める
                hash = sha256.ComputeHash(source);

                sha256.Clear();
            }

            //結果をバイト型配列から16進数を前提とした文字列に変換

            string[] sTemp = Array.ConvertAll(hash, value => value.ToString("x2"));

            return String.Join("", sTemp);
        }
    }
}
