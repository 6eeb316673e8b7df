using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using KeyGuardCommon;
using KeyGuardDrv;
using KeyGuardProt;
using Xunit;

namespace KeyGuard.Tests.Protocol
{
    // Сервер драйвера и заглушки ключниц на петлевых адресах
    [Collection("Протокол")]
    public class TLoopbackTests
    {
        /// <summary>
        /// Reads an Int32 with BitConverter from the first four bytes of each command's data and
        /// sorts the values, so the result does not depend on the order the server sent the
        /// commands.
        /// </summary>
        private static List<int> Bases(IEnumerable<byte[]> AData) => AData.Select(D => System.BitConverter.ToInt32(D, 0)).OrderBy(B => B).ToList();

        [Fact]
        public void KnownCabinetConnectsAndReportsKeyStates()
        {
            using (var S = new TStand((10, "127.0.0.2", new[] { 1, 2, 3 })))
            {
                var C = S.Cabinet("127.0.0.2", new[] { 1 }, new[] { 2 });
                C.UnknownKeys.Add(3);
                Assert.True(S.Events.WaitFor(E => E.States.Count >= 3 && E.Events.Any()));
                // The first event is MsgID 1 for the cabinet SDN 10, with an empty card and zero
                // module and place.
                Assert.Equal((10, 1, "", 0, 0), S.Events.Read(E => E.Events[0]));
                // на месте - 1, выдан - 20, неизвестен ключнице - 5; о неизвестном ключе состояние не спрашивают
                Assert.Equal(new[] { (101, 1), (102, 20), (103, 5) }, S.Events.Read(E => E.States.OrderBy(X => X.SDN).ToArray()));
                // State queries 0x82/0xF0 went out only for bases 1 and 2.
                Assert.Equal(new List<int> { 1, 2 }, Bases(C.Commands(0x82, 0xF0)));
                Assert.Equal(34, S.Drv.ClientList[0].DevState);
            }
        }

        /// <summary>
        /// Holds a loopback port with a separate listener, so the server's own listen on that port
        /// fails.
        /// </summary>
        [Fact]
        public void BusyPortIsLoggedOnceAndServerStops()
        {
            var VBusy = new TcpListener(IPAddress.Loopback, 0);
            VBusy.Start();
            try
            {
                var VLog = new KeyGuardLogBuff("KeyGuardTest");
                // Port 0 asked the system for a free port, so the real port is read back from
                // LocalEndpoint.
                var VThreads = new KeyGuardThreads(new TKeyGuardProtDrv(new TEventsRecorder(), ""), VLog, "127.0.0.1", ((IPEndPoint)VBusy.LocalEndpoint).Port);
                VThreads.StartTCPListener();
                System.Threading.Thread.Sleep(500);
                VThreads.StopTCPListener();
                // FBuff is private to KeyGuardLogBuff and is read by reflection. Exactly one
                // logged line may contain "Исключение", so the failed start must not be retried
                // and logged again during the 500 ms.
                Assert.Single(KeyGuard.Tests.TUiThread.Field<Queue<string>>(VLog, "FBuff"), L => L.Contains("Исключение"));
            }
            finally
            {
                // Frees the port even when an assertion fails.
                VBusy.Stop();
            }
        }

        [Fact]
        public void CabinetNotInListIsRefused()
        {
            using (var S = new TStand((10, "127.0.0.2", new[] { 1 })))
            {
                var C = S.Cabinet("127.0.0.3", new[] { 1 });
                Assert.True(TStand.Wait(() => C.Closed));
                Assert.Empty(C.Commands(0xA2, 0x31));
                Assert.True(S.Events.Read(E => E.Events.Count + E.States.Count) == 0);
            }
        }

        /// <summary>
        /// The card number comes back as hex text without leading zeros: 0xABCDEF gives "ABCDEF"
        /// and 0x1234 gives "1234". Module 3 and place 5 pass through unchanged.
        /// </summary>
        [Fact]
        public void CabinetEventsReachOnEvent()
        {
            using (var S = new TStand((10, "127.0.0.2", new[] { 1, 2 })))
            {
                var C = S.Cabinet("127.0.0.2", new[] { 1, 2 });
                Assert.True(S.Events.WaitFor(E => E.States.Count == 2));
                C.TakeKey(2, 3, 5, 0xABCDEF);
                Assert.True(S.Events.WaitFor(E => E.Events.Contains((102, 20, "ABCDEF", 3, 5)) && E.States.Contains((102, 20))));
                C.ReturnKey(2, 3, 5, 0x1234);
                // The state after the return must be the last one recorded (102, 1), not just one
                // somewhere in the list.
                Assert.True(S.Events.WaitFor(E => E.Events.Contains((102, 21, "1234", 3, 5)) && E.States.Last() == (102, 1)));
                C.OpenCase();
                // A case event is reported against the cabinet SDN 10, not a key SDN.
                Assert.True(S.Events.WaitFor(E => E.Events.Contains((10, 22, "", 0, 0))));
                Assert.Equal(0, S.Drv.ClientList[0].PanelBreakStatus);
                C.AccessPoint(false);
                C.AccessPoint(true);
                Assert.True(S.Events.WaitFor(E => E.Events.Contains((10, 11, "", 0, 0)) && E.Events.Contains((10, 12, "", 0, 0))));
            }
        }

        private static List<TUser> Users(int ACount) =>
            Enumerable.Range(1, ACount).Select(I => new TUser("Пользователь " + I, "12" + I, System.BitConverter.GetBytes(0x100L + I), new List<int> { 101, 102, 999 }.Take(I).ToList())).ToList();

        /// <summary>
        /// Progress must end at 100 and pass through at least one value between 0 and 100. It must
        /// also never go down, which is checked by comparing it with its sorted copy.
        /// </summary>
        [Fact]
        public void FullInitRunsTo100WithProgress()
        {
            using (var S = new TStand((10, "127.0.0.2", new[] { 1, 2 })))
            {
                var C = S.Cabinet("127.0.0.2", new[] { 1, 2 });
                Assert.True(S.Events.WaitFor(E => E.States.Count == 2));
                S.Threads.CreateInitCMDList(10, Users(2));
                Assert.True(S.Events.WaitFor(E => E.Progress.Contains(100)));
                var P = S.Events.Read(E => E.Progress.ToList());
                Assert.Equal(100, P.Last());
                Assert.Contains(P, X => X > 0 && X < 100);
                Assert.Equal(P.OrderBy(X => X), P);
                // The stub shows key SDNs 101 and 102 as bases 1 and 2, and the card in hex, so
                // 0x101 becomes "101".
                Assert.Equal(new[] { "Пользователь 1/121/101/1", "Пользователь 2/122/102/1,2" },
                    C.Users.Select(U => U.Name + "/" + U.Pin + "/" + U.Card.ToString("X") + "/" + string.Join(",", U.Keys)));
                // InitCount is back to 0 once init finishes.
                Assert.Equal(0, S.Drv.ClientList[0].InitCount);
            }
        }

        /// <summary>
        /// The stub refuses the first init command, so -1 must be the first and only progress
        /// value.
        /// </summary>
        [Fact]
        public void RefusedInitCommandReportsMinusOne()
        {
            using (var S = new TStand((10, "127.0.0.2", new[] { 1 })))
            {
                var C = S.Cabinet("127.0.0.2", new[] { 1 });
                Assert.True(S.Events.WaitFor(E => E.States.Count == 1));
                C.RefuseNextInit = true;
                S.Threads.CreateInitCMDList(10, Users(3));
                Assert.True(S.Events.WaitFor(E => E.Progress.Contains(-1)));
                Assert.Equal(-1, S.Events.Read(E => E.Progress[0]));
                // Gives the server time to send more 0x81/0x50 commands or progress, if it were
                // going to.
                System.Threading.Thread.Sleep(600);
                Assert.Empty(C.Commands(0x81, 0x50));// - после отказа остальное не пишется
                Assert.Equal(new short[] { -1 }, S.Events.Read(E => E.Progress.ToArray()));// - и успеха за отказом нет
            }
        }

        /// <summary>
        /// The client is still in ClientList and connected, but FullInit must return false.
        /// StopInit on that client must not report any progress either.
        /// </summary>
        [Fact]
        public void InitOnStoppedServerIsRefused()
        {
            using (var S = new TStand((10, "127.0.0.2", new[] { 1 })))
            {
                S.Cabinet("127.0.0.2", new[] { 1 });
                Assert.True(S.Events.WaitFor(E => E.States.Count == 1));
                S.Drv.StopServer();// - ключница в списке на связи, потоков сервера нет
                Assert.False(S.Drv.FullInit(10, Users(1)));
                S.Drv.StopInit(10);
                Assert.Empty(S.Events.Read(E => E.Progress));
            }
        }

        /// <summary>
        /// Thirty users keep init running long enough to stop it part way. The test waits for two
        /// progress reports so that the stop lands mid-run.
        /// </summary>
        [Fact]
        public void StopInitEndsInit()
        {
            using (var S = new TStand((10, "127.0.0.2", new[] { 1 })))
            {
                var C = S.Cabinet("127.0.0.2", new[] { 1 });
                Assert.True(S.Events.WaitFor(E => E.States.Count == 1));
                S.Threads.CreateInitCMDList(10, Users(30));
                Assert.True(S.Events.WaitFor(E => E.Progress.Count >= 2));
                S.Threads.StopInit(10);
                // Counts written user commands at the moment of stopping. After 1200 ms, at most
                // one more may have arrived.
                int VWritten = C.Commands(0x81, 0x50).Count;
                System.Threading.Thread.Sleep(1200);
                Assert.InRange(C.Commands(0x81, 0x50).Count, VWritten, VWritten + 1);// - одна могла уйти до остановки
                Assert.DoesNotContain((short)100, S.Events.Read(E => E.Progress.ToList()));
                Assert.Equal(0, S.Drv.ClientList[0].InitCount);
                Assert.Equal(0, S.Drv.ClientList[0].InitCountProgress);
            }
        }

        /// <summary>
        /// Cabinet 10 owns keys 101 and 102, and cabinet 20 owns keys 205 and 206 (base 6 is taken,
        /// so state 20). Each stub's state queries must name only its own bases, and both
        /// connections must stay open.
        /// </summary>
        [Fact]
        public void TwoCabinetsReceiveOnlyTheirOwnCommands()
        {
            using (var S = new TStand((10, "127.0.0.2", new[] { 1, 2 }), (20, "127.0.0.3", new[] { 5, 6 })))
            {
                var A = S.Cabinet("127.0.0.2", new[] { 1, 2 });
                var B = S.Cabinet("127.0.0.3", new[] { 5 }, new[] { 6 });
                Assert.True(S.Events.WaitFor(E => E.States.Count >= 4));
                Assert.Equal(new[] { (101, 1), (102, 1), (205, 1), (206, 20) }, S.Events.Read(E => E.States.OrderBy(X => X.SDN).ToArray()));
                Assert.Equal(new List<int> { 1, 2 }, Bases(A.Commands(0x82, 0xF0)));
                Assert.Equal(new List<int> { 5, 6 }, Bases(B.Commands(0x82, 0xF0)));
                Assert.False(A.Closed || B.Closed);
            }
        }
    }
}
