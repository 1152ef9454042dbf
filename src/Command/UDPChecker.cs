using AssistTool.src.Common;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace AssistTool.src.Command
{
    /// <summary>
    /// Checks UDP ports through the test server (server type RX). No log shows a UDP datagram, so
    /// this checker skips the OpenVPN backup, receives on each port while the request runs and
    /// answers each datagram that carries that port's token with the same token.
    /// </summary>
    class UDPChecker : TCPChecker
    {
        public override PortCheckResult Execute(ref Dictionary<string, string> extraParam)
        {
            var sendData = SendDataCreator.createSendData(config_.PortBeginNumber, config_.PortCount);
            var receivers = new List<UdpClient>();
            foreach (var data in sendData)
            {
                try
                {
                    var receiver = new UdpClient(data.Key);
                    receivers.Add(receiver);
                    Answer(receiver, data.Value);
                }
                catch (Exception ex)
                {
                    // The port stays unanswered, so the server reports it as NG.
                    Logger.Error("open udp port failed. port:" + data.Key.ToString() + ", msg:" + ex.Message);
                }
            }

            try
            {
                return Connect(sendData, extraParam);
            }
            finally
            {
                foreach (var receiver in receivers)
                {
                    receiver.Close();
                }
            }
        }

        // Runs until the receiver is closed, which ends the pending receive with an exception.
        private static async void Answer(UdpClient receiver, string token)
        {
            try
            {
                while (true)
                {
                    var received = await receiver.ReceiveAsync();
                    if (Encoding.UTF8.GetString(received.Buffer) == token)
                    {
                        await receiver.SendAsync(received.Buffer, received.Buffer.Length, received.RemoteEndPoint);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
