/*
 * Turns semicolon-separated text with a header row into an XML device configuration, one key node
 * per data row, on a background task. ConfigImport builds a single group node and adds one key
 * node with its parameters under it for each row. It reports progress through the callback and
 * stops early on cancellation. ToBytes only checks that the key serial is hex text. Any malformed
 * row makes the whole import return failure instead of partial XML.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Threading;
using System.Threading.Tasks;
using BastionCommonConst;
using DriverConfig;

namespace KeyGuardConfigExt
{
    public class TConfigParse : IExtConfig
    {
        /// <summary>
        /// Returns (true, XML text) on success; every rejection returns false with an error
        /// message, and cancellation returns false with an empty message.
        /// </summary>
        public Task<Tuple<bool, string>> ConfigImport(string AInput, IExtConfigAsyncCallback ACallback, CancellationToken ACancel)
        {
            return Task<Tuple<bool, string>>.Factory.StartNew(() =>
            {
                ACallback.SetProgress(0, 100);

                XElement xelm = new XElement("Config");

                XElement xeDevice = new XElement("Node",
                    new XAttribute("DevType", TBastionDevTypes.tpGroup),
                    new XAttribute("Address", "1"));
                xelm.Add(xeDevice);

                int code = 0;

                try
                {
                    // Input shorter than nine characters makes Substring throw, which the catch
                    // below turns into the same failure result.
                    if (AInput.Substring(0, 9) != "\"Название")
                    {
                        return new Tuple<bool, string>(false, "Неверный файл конфигурации!");
                    }

                    // Rows are split on CRLF with blank rows dropped; row 0 is the header and is
                    // skipped by starting at 1.
                    string[] lines = AInput.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    for (int i=1; i < lines.Length; i++)
                    {
                        string[] columns = lines[i].Split(';');
                        string name = columns[0].Replace("\"", "");
                        if (columns[1] != "")
                        {
                            int parsedCode;
                            // Quotes and non-digits are stripped before parsing, so "A-12" gives
                            // 12. A value with no digits, or an empty cell, continues numbering
                            // from the previous row, so the next row gets 13.
                            if (int.TryParse(Regex.Replace(columns[1].Replace("\"", ""), "[^\\d]+", ""), out parsedCode))
                                code = parsedCode;
                            else
                                code++;
                        }
                        else
                        {
                            code++;
                        }
                        // A non-integer address, or a row with fewer than four columns, throws and
                        // fails the whole import.
                        int address = int.Parse(columns[2].Replace("\"", ""));
                        string keySerial = columns[3].Replace("\"", "");

                        // ToBytes returns null for blank or odd-length serials, and throws on
                        // non-hex characters, so either way the row is rejected.
                        if (ToBytes(keySerial) == null)
                        {
                            throw new Exception();
                        }

                        // Room defaults to this placeholder when the fifth column is absent or
                        // empty.
                        string room = "[не указан]";
                        if (columns.Length > 4 && columns[4] != "")
                        {
                            Regex rgx = new Regex("[^a-zA-Z0-9а-я-А-Я]");
                            room = rgx.Replace(columns[4], "");

                            int digits = 0;
                            int letters = 0;
                            foreach (char c in room)
                            {
                                if (char.IsDigit(c))
                                    digits++;
                                if (char.IsLetter(c))
                                    letters++;
                            }

                            // After filtering, a room may hold at most five digits and one letter:
                            // "12A" passes, while "AB1" fails on two letters.
                            if (digits > 5 || letters > 1)
                            {
                                return new Tuple<bool, string>(false, "Неверный файл конфигурации!");
                            }
                        }

                        XElement xekey = new XElement("Node", new XAttribute("DevType", 19), new XAttribute("Address", address), new XAttribute("Name", name));

                        XElement xePars = new XElement("Params");
                        xePars.Add(new XElement("Param", new XAttribute("ID", "Name"), name));
                        xePars.Add(new XElement("Param", new XAttribute("ID", "PlaceNubmer"), code));
                        xePars.Add(new XElement("Param", new XAttribute("ID", "KeyAddr"), address));
                        xePars.Add(new XElement("Param", new XAttribute("ID", "KeyNumber"), keySerial));
                        xePars.Add(new XElement("Param", new XAttribute("ID", "RoomName"), room));

                        xekey.Add(xePars);

                        xeDevice.Add(xekey);

                        // Checked after the row is already appended; the partial XML is discarded.
                        if (ACancel.IsCancellationRequested)
                            { return new Tuple<bool, string>(false, ""); }

                        // Progress runs from 1 to lines.Length - 1, so the last row reports
                        // complete before the final 100/100.
                        ACallback.SetProgress(i, lines.Length - 1);
                    }
                }
                catch
                {
                    return new Tuple<bool, string>(false, "Неверный файл конфигурации!");
                }


                ACallback.SetProgress(100, 100);
                return new Tuple<bool, string>(true, xelm.ToString());
            }, ACancel);
        }

        /// <summary>
        /// Converts each pair of characters to one byte, so "0AFF" gives {0x0A, 0xFF}.
        /// </summary>
        public static byte[] ToBytes(string hexstr)
        {
            if (string.IsNullOrWhiteSpace(hexstr))
            {
                return null;
            }
            if (hexstr.Length % 2 != 0)
            {
                return null;
            }

            byte[] data = new byte[hexstr.Length / 2];
            int index = 0;
            for (int i = 0; i < hexstr.Length; i += 2)
            {
                string byteValue = hexstr.Substring(i, 2);
                data[index] = byte.Parse(byteValue, System.Globalization.NumberStyles.AllowHexSpecifier);
                index++;
            }
            return data;
        }

        /// <summary>
        /// Export always returns false with a message, without reading its input.
        /// </summary>
        public Task<Tuple<bool, string>> ConfigExport(string AInput, IExtConfigAsyncCallback ACallback, CancellationToken ACancel)
        {
            return Task<Tuple<bool, string>>.Factory.StartNew(() =>
            {
                return new Tuple<bool, string>(false, "Экспорт не реализован");
            }, ACancel);
        }
    }
}
