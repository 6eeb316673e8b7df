/*
 * Harness for the loopback protocol tests. TEventsRecorder stores every IEvents callback under a
 * lock, and tests read it only through WaitFor and Read. TStand builds the driver, picks a free
 * port, registers one TClient per configured cabinet, and then starts the listener. Cabinet then
 * creates stubs that connect to it. Dispose stops the listener first and then closes the stubs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CabinetStub;
using KeyGuardCommon;
using KeyGuardDrv;
using KeyGuardProt;

namespace KeyGuard.Tests.Protocol
{
    // Запись вызовов IEvents
    public class TEventsRecorder : IEvents
    {
        /// <summary>
        /// These lists are written from server threads under lock(this), so callers must read them
        /// through WaitFor or Read.
        /// </summary>
        public readonly List<(int SDN, int State)> States = new List<(int, int)>();
        public readonly List<short> Progress = new List<short>();
        public readonly List<(int SDN, int MsgID, string Card, int Module, int Place)> Events = new List<(int, int, string, int, int)>();

        public void OnState(int ADevSDN, int AState) { lock (this) States.Add((ADevSDN, AState)); }
        /// <summary>
        /// Only the percent is kept; ANoData is not recorded.
        /// </summary>
        public void InitProgressAndResult(int ASDN, short APercent, bool ANoData = false) { lock (this) Progress.Add(APercent); }
        /// <summary>
        /// The date is dropped, so tests can compare event tuples exactly.
        /// </summary>
        public void OnEvent(int ASDN, int AMsgID, DateTime ADateTime, string ACardNo = "", int AModuleNo = 0, int APlaceNo = 0)
        {
            lock (this) Events.Add((ASDN, AMsgID, ACardNo, AModuleNo, APlaceNo));
        }

        /// <summary>
        /// The condition runs inside the lock on every poll, so it sees the lists in a consistent
        /// state while server threads add to them.
        /// </summary>
        public bool WaitFor(Func<TEventsRecorder, bool> ACondition, int AMs = 5000) => TStand.Wait(() => { lock (this) return ACondition(this); }, AMs);
        /// <summary>
        /// The result may be a live list, so callers that keep a list copy it inside ARead with
        /// ToList or ToArray.
        /// </summary>
        public T Read<T>(Func<TEventsRecorder, T> ARead) { lock (this) return ARead(this); }
    }

    // Сервер ключниц на 127.0.0.1 (минуя лицензию TKeyGuardProtDrv.StartServer) и заглушки ключниц на 127.0.0.x.
    // Ключ: SDN = SDN ключницы * 10 + место в базе.
    public class TStand : IDisposable
    {
        public readonly TEventsRecorder Events = new TEventsRecorder();
        public readonly TKeyGuardProtDrv Drv;
        public readonly KeyGuardThreads Threads;
        private readonly int FPort;
        private readonly List<TCabinetStub> FCabinets = new List<TCabinetStub>();

        public TStand(params (int SDN, string IP, int[] Bases)[] AClients) : this(null, AClients) { }

        /// <summary>
        /// A non-null AEvents sends the driver's callbacks there, and Events then stays empty.
        /// </summary>
        public TStand(IEvents AEvents, params (int SDN, string IP, int[] Bases)[] AClients)
        {
            Drv = new TKeyGuardProtDrv(AEvents ?? Events, "");
            var VLog = new KeyGuardLogBuff("KeyGuardTest");
            // Binding to port 0 and stopping again yields a port number that is free at that
            // moment. The server listens on it next.
            var VFree = new TcpListener(IPAddress.Loopback, 0);
            VFree.Start();
            FPort = ((IPEndPoint)VFree.LocalEndpoint).Port;
            VFree.Stop();
            Threads = new KeyGuardThreads(Drv, VLog, "127.0.0.1", FPort);
            // Each base becomes a tuple (1, base, SDN*10+base, "", "", ""); for example, cabinet
            // 10 with base 3 gives key 103.
            foreach (var C in AClients)
                Drv.ClientList.Add(new TClient(Drv, Threads.MessageBuff, Threads.CommandList, VLog,
                    C.Bases.Select(B => Tuple.Create(1, B, C.SDN * 10 + B, "", "", "")).ToList(), C.SDN, C.IP, false, false));
            // The listener starts only after every client is in ClientList, so the first
            // connection already finds its cabinet.
            Threads.StartTCPListener();
        }

        /// <summary>
        /// A base listed in both arrays ends up taken, because ATaken is applied second. The stub
        /// is added to FCabinets before connecting, so Dispose closes it even if Connect keeps
        /// failing. The loop tries 41 times, with 50 ms between tries; on try 41 (i = 40) the
        /// filter is false and the SocketException propagates.
        /// </summary>
        public TCabinetStub Cabinet(string AIP, int[] AInPlace, int[] ATaken = null)
        {
            var VCabinet = new TCabinetStub(AIP);
            foreach (var B in AInPlace) VCabinet.Keys[B] = true;
            foreach (var B in ATaken ?? new int[0]) VCabinet.Keys[B] = false;
            FCabinets.Add(VCabinet);
            for (int i = 0; ; i++)
                try { VCabinet.Connect("127.0.0.1", FPort); return VCabinet; }
                catch (SocketException) when (i < 40) { Thread.Sleep(50); }// - Сервер еще не слушает
        }

        /// <summary>
        /// Polls every 20 ms until the deadline. It then checks once more, so a condition that
        /// became true during the last sleep still counts.
        /// </summary>
        public static bool Wait(Func<bool> ACondition, int AMs = 5000)
        {
            for (var VEnd = DateTime.Now.AddMilliseconds(AMs); DateTime.Now < VEnd; Thread.Sleep(20))
                if (ACondition()) return true;
            return ACondition();
        }

        public void Dispose()
        {
            Threads.StopTCPListener();
            FCabinets.ForEach(C => C.Dispose());
        }
    }
}
