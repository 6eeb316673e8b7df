/*
 * Accepts TCP connections from devices on one IP and port and hands each one to the TClient
 * registered for the sender's address. The constructor parses the address and starts Listener on a
 * background task at once. Listener owns the TcpListener and loops while IAMWorking is true,
 * polling Pending every millisecond instead of blocking in AcceptTcpClient. Stop cancels the
 * token, clears IAMWorking, stops every client in the shared ClientList and stops the listener,
 * which ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using KeyGuardProt;

namespace KeyGuardDrv
{
    public class TCPServer // - Поток обработки сообщений СП
    {
        /// <summary>
        /// Set by StartListener and cleared by Stop. The accept loop runs while it is true, and
        /// Stop does nothing once it is false.
        /// </summary>
        public bool IAMWorking;
        private TcpListener FListener;// - TCP Listener.
        private readonly IPAddress FIP;
        private readonly int FPort;
        private readonly KeyGuardLogBuff FKeyGuardLogBuff;
        private readonly TKeyGuardProtDrv FKeyGuardProtDrv;
        /// <summary>
        /// Checked inside the accept loop so that a Stop arriving during an accept breaks out
        /// before the new connection is attached.
        /// </summary>
        private readonly CancellationTokenSource FCancelTokenSource = new CancellationTokenSource();

        public TCPServer(TKeyGuardProtDrv AKeyGuardProtDrv, KeyGuardLogBuff AKeyGuardLogBuff, string AIP, int APort)
        {
            FKeyGuardProtDrv = AKeyGuardProtDrv;            
            FKeyGuardLogBuff = AKeyGuardLogBuff;
            // IPAddress.Parse throws on a malformed address, so the constructor fails before any
            // task is started.
            FIP = IPAddress.Parse(AIP);
            FPort = APort; 
            StartListener();
        }

        private void StartListener()//- Запуск потока обработки сообщений СП
        {
            // Guards against a second start: the listener task is launched on the transition from
            // false to true and not again.
            if (IAMWorking == false)            
                IAMWorking = true;
            else return;
            Task.Factory.StartNew(() => { Listener(); });
        }

        private void Listener()//- Поток обработки сообщений СП
        {
            try
            {//- Объекты для прослушки подключений и входящих данных.
                FListener = new TcpListener(FIP, FPort);
                FListener.Start();
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                    String.Format("Сервер запущен: {0}:{1}", FIP, FPort), true);
            }
            catch (Exception e)
            {
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                    String.Format("Сервер: {0}:{1}\nИсключение:\n{2}\n", FIP, FPort, e), true);
                // After a bind failure IAMWorking stays true, but no accept loop runs.
                return;
            }
            
            while (IAMWorking)
            {
                try
                {// Если есть желающие присоединится или в списке клиентов что-то есть.
                    // Pending lets the loop re-check IAMWorking and the token every millisecond
                    // rather than block in AcceptTcpClient.
                    if (FListener.Pending())
                {
                    // While ClientList is empty, pending connections are not accepted and stay
                    // queued in the listener.
                    if (FKeyGuardProtDrv.ClientList.Count > 0)
                    {
                        if (FCancelTokenSource.IsCancellationRequested)
                            break;
                    var ViNewClient = FListener.AcceptTcpClient();
                        FKeyGuardLogBuff.AddMessage("DebugEvent", TLogConst.GetCurrentMethod(),
                            String.Format("[Client connected] {0}", ViNewClient.Client.RemoteEndPoint), true);

                        var remoteIpEndPoint = (IPEndPoint)ViNewClient.Client.RemoteEndPoint;
                        // The match is on the remote IP only, so a reconnect from the same address
                        // replaces that TClient's current session. An unregistered address yields
                        // null.
                        TClient Client = FKeyGuardProtDrv.ClientList.GetClientByIP(remoteIpEndPoint.Address.ToString());
                        if (FCancelTokenSource.IsCancellationRequested)
                        {
                            ViNewClient.Close();
                            break;
                        }
                        if (Client != null)
                        {
                            // RecreateClient cancels the previous HandleDevice task and closes the
                            // old socket before the new TcpClient is attached and RunTask starts a
                            // fresh loop.
                            Client.RecreateClient();
                            // With a 1500 ms receive timeout, a silent device makes the client's
                            // read throw instead of blocking its loop indefinitely.
                            ViNewClient.ReceiveTimeout = 1500;
                            Client.Client = ViNewClient;// Присоединяем клиента к существующему устройству.
                            Client.IsConnect = true;
                            Client.RunTask();
                            Client = null;
                        }
                        else
                        {
                            FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                                String.Format("Неизвестное устройство {0}", ViNewClient.Client.RemoteEndPoint), true);
                            ViNewClient.Close();
                        }
                    }
                    }
                    if (FCancelTokenSource.IsCancellationRequested)
                        break;

                    Thread.Sleep(1);
                }
                catch (Exception e)
                {
                    // An error inside one iteration is logged and the loop carries on.
                    FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                        String.Format("Исключение:\n{0}\n", e),true);                        
                }
            }
            FListener.Stop();
        }       

        public void Stop()
        {
            FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                        String.Format("Сервер: {0}:{1}\nОстановка.\n", FIP, FPort),true);
            if (IAMWorking)
            {
                FCancelTokenSource.Cancel();
                IAMWorking = false;
                FKeyGuardProtDrv.ClientList.StopAllClient();                
                // FListener can still be null if Listener has not created it yet.
                FListener?.Stop();
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                        String.Format("Сервер: {0}:{1}\nОстановлен.\n", FIP, FPort),true);
            }
        }
    }
}
