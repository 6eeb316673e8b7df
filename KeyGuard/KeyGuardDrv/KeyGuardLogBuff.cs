using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace KeyGuardDrv
{
    public static class TLogConst
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod() //- Имя вызывающего метода
        {
            // Frame 0 is this method and frame 1 is its caller. NoInlining keeps this method in
            // its own frame, so index 1 stays correct. Returns "" when there is no caller frame.
            var Frame = new StackTrace().GetFrame(1);
            return Frame == null ? "" : Frame.GetMethod().Name;
        }
    }

    /// <summary>
    /// Буфер журнала протокольной части. Сообщения с флагом записи копятся в буфере
    /// и пишутся в текстовый файл <имя>.log в рабочей папке, пока журнал включен.
    /// </summary>
    public class KeyGuardLogBuff
    {
        /// <summary>
        /// While file logging is off, only the newest 1000 lines are kept and older ones are
        /// discarded.
        /// </summary>
        private const int MaxBuffCount = 1000;// - Больше не держим, пока журнал выключен
        private readonly string FFileName;
        private readonly Queue<string> FBuff = new Queue<string>();
        private bool FLogStatus;

        public KeyGuardLogBuff(string AName)
        {
            // The path is fixed at construction; later changes of the working directory do not
            // move the file.
            FFileName = Path.Combine(Environment.CurrentDirectory, AName + ".log");
        }

        /// <summary>
        /// Добавление сообщения
        /// </summary>
        /// <param name="AKind">"WriteOnlyTXT" - только в файл, "DebugEvent" - еще и в отладочный вывод</param>
        /// <param name="AMethod">метод-источник</param>
        /// <param name="AText">текст</param>
        /// <param name="AWriteLog">писать ли сообщение</param>
        public void AddMessage(string AKind, string AMethod, string AText, bool AWriteLog)
        {
            // With the flag off, the message is dropped entirely, including the debug output.
            if (!AWriteLog)
                return;
            var VLine = string.Format("{0:dd.MM.yyyy HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, AKind, AMethod, AText);
            if (AKind == "DebugEvent")
                Debug.WriteLine(VLine);
            lock (FBuff)
            {
                FBuff.Enqueue(VLine);
                // Trimming happens before the flush, so a file that has been failing to open never
                // holds more than 1000 pending lines.
                while (FBuff.Count > MaxBuffCount)
                    FBuff.Dequeue();
                // Flushing inside the lock keeps file writes in the same order as enqueues across
                // threads.
                if (FLogStatus)
                    Flush();
            }
        }

        /// <summary>
        /// Включение/выключение записи журнала в файл
        /// </summary>
        public void UpdateLogStatus(bool AStatus)
        {
            lock (FBuff)
            {
                FLogStatus = AStatus;
                if (FLogStatus)
                    Flush();
            }
        }

        private void Flush()
        {
            try
            {
                // The buffer is cleared only after a successful write. On failure the lines stay
                // and are retried with the next message.
                File.AppendAllLines(FFileName, FBuff);
                FBuff.Clear();
            }
            catch (Exception e)
            {
                // Write errors go only to debug output and never reach the caller.
                Debug.WriteLine("Ошибка записи журнала " + FFileName + ": " + e.Message);
            }
        }
    }
}
