/*
 * Sends one SMS through a modem on a serial port using AT text-mode commands. Settings come from
 * appSettings, and up to four command-line arguments (number, message, port, baud rate, in that
 * order) replace them when non-empty. The number and message have control characters stripped,
 * then all four values are checked before the port is opened and the commands are written with
 * fixed pauses between them. Main returns void, so failures show only as console lines starting
 * with "ERROR :".
 */
using System;
using System.Configuration;
using System.IO.Ports;

namespace OutputSMS
{
    class Program
    {
        static void Main(string[] args)
        {
            // get the appSettings values from Configuration
            string port_config = ConfigurationManager.AppSettings["port"];
            string baud_config = ConfigurationManager.AppSettings["baudrate"];
            string msg_config = ConfigurationManager.AppSettings["message"];
            string mobile_config = ConfigurationManager.AppSettings["toMobile"];

            // override with parameters if services call to this program with parameters
            if (args.Length >= 1 && !string.IsNullOrEmpty(args[0]))
            {
                // Arguments are positional, and an empty one keeps the configured value, so args
                // {"", "Hi"} changes only the message.
                mobile_config = args[0];
            }

            if (args.Length >= 2 && !string.IsNullOrEmpty(args[1]))
            {
                msg_config = args[1];
            }

            if (args.Length >= 3 && !string.IsNullOrEmpty(args[2]))
            {
                port_config = args[2];
            }

            if (args.Length >= 4 && !string.IsNullOrEmpty(args[3]))
            {
                baud_config = args[3];
            }

            // keep values from injecting further AT commands
            mobile_config = RemoveChars(mobile_config, '"', '\r', '\n', '\u001A', '\u001B');
            // The message keeps CR and LF so it can span lines; only Ctrl-Z (26), which ends the
            // body, and Esc (27), which cancels it, are removed.
            msg_config = RemoveChars(msg_config, '\u001A', '\u001B');

            // check for empty values      
            if (string.IsNullOrEmpty(port_config) || string.IsNullOrEmpty(baud_config) || string.IsNullOrEmpty(mobile_config) || string.IsNullOrEmpty(msg_config))
            {
                Console.WriteLine("ERROR : Parameter missing");
                return;
            }

            // check for COM port available 
            if (Array.IndexOf(SerialPort.GetPortNames(), port_config) < 0)
            {
                Console.WriteLine("ERROR : Port Not Available");
                return;
            }

            // create SerialPort class
            SerialPort serialPort = new SerialPort();
            serialPort.PortName = port_config;

            // check if serial port is already opened
            if (serialPort.IsOpen)
            {
                Console.WriteLine("ERROR : Already Opened");
                return;
            }

            try
            {
                // A non-numeric baud rate makes Convert.ToInt32 throw a FormatException, which the
                // catch below reports.
                serialPort.BaudRate = Convert.ToInt32(baud_config);

                // open serial port       
                serialPort.Open();
                if (serialPort.IsOpen)
                {
                    //AT command check
                    serialPort.Write("AT\r");
                    // No reply is read, so each pause only gives the modem time to handle the
                    // command before the next one.
                    System.Threading.Thread.Sleep(200);

                    // set text mode
                    serialPort.Write("AT+CMGF=1\r");
                    System.Threading.Thread.Sleep(200);

                    // set mobile number
                    serialPort.Write("AT+CMGS=\"" + mobile_config + "\"\r\n");
                    // This pause lets the modem show its '>' prompt before the body is written.
                    System.Threading.Thread.Sleep(200);

                    // write message and close
                    serialPort.Write(msg_config + char.ConvertFromUtf32(26));
                    // Character 26 after the body tells the modem to send, and the longer wait
                    // gives it time to do so before Close.
                    System.Threading.Thread.Sleep(1000);
                    serialPort.Close();
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("ERROR : " + err.Message);
            }
        }

        /// <summary>
        /// Removes every occurrence of each given character, so "\"123\"\r" with '"' and '\r'
        /// becomes "123"; null passes through and then fails the empty check in Main.
        /// </summary>
        private static string RemoveChars(string value, params char[] chars)
        {
            if (value == null)
            {
                return null;
            }

            foreach (char c in chars)
            {
                // An empty chars array leaves the value unchanged.
                value = value.Replace(c.ToString(), string.Empty);
            }

            return value;
        }
    }
}
