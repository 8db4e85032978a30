// Stand-in for the camera (a device): the console program around CameraServer.
using System;
using System.Collections.Generic;
using System.Threading;
using SELRELIA.DRAMEREL.VNPStreamer;

namespace Camera
{
    /// <summary>
    /// Runs a CameraServer configured from the command-line options, writes its Printed text to the
    /// console and turns each 'event TYPE PORT' line of standard input into SendEvent; 'quit' stops
    /// the server, while end of input leaves it running until the process ends.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// --port P [--user U --password W] [--video FILE…] [--audio FILE] [--temperature T] [--max-users N] [--talk FILE];
        /// then reads "event TYPE PORT" and "quit" from standard input.
        /// </summary>
        public static void Main(string[] args)
        {
            CameraServer camera = new CameraServer();
            List<string> videoFiles = new List<string>();
            for (int i = 0; i < args.Length - 1; i++)
            {
                switch (args[i])
                {
                    case "--port": camera.Port = int.Parse(args[++i]); break;
                    case "--user": camera.User = args[++i]; break;
                    case "--password": camera.Password = args[++i]; break;
                    case "--audio": camera.AudioFile = args[++i]; break;
                    case "--temperature": camera.Temperature = int.Parse(args[++i]); break;
                    case "--max-users": camera.MaxUsers = int.Parse(args[++i]); break;
                    case "--talk": camera.TalkFile = args[++i]; break;
                    case "--video":
                        while (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
                        {
                            videoFiles.Add(args[++i]);
                        }
                        break;
                }
            }
            camera.VideoFiles = videoFiles.ToArray();
            camera.Printed += Console.WriteLine;
            camera.Start();
            Console.WriteLine("camera: listening on 127.0.0.1:{0}", camera.Port);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                EventType eventType;
                int alarmPort;
                if (words.Length == 3 && words[0] == "event" && Enum.TryParse(words[1], true, out eventType) && int.TryParse(words[2], out alarmPort))
                {
                    camera.SendEvent(eventType, alarmPort);
                }
                else if (words.Length > 0)
                {
                    Console.WriteLine("camera: commands are 'event TYPE PORT' and 'quit'");
                }
            }
            if (line == null)
            {
                // Without standard input the camera runs until it is ended.
                Thread.Sleep(Timeout.Infinite);
            }
            camera.Stop();
        }
    }
}
