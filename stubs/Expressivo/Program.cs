// Stand-in for the Expressivo text-to-speech server: it listens on 127.0.0.1:17024 and prints,
// one line each, the text of every "SayIt|text" line it receives instead of speaking it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class Program {
    static void Main() {
        var listener = new TcpListener(IPAddress.Loopback, 17024);
        listener.Start();
        Console.WriteLine("Expressivo listening on 127.0.0.1:17024");
        while (true) {
            var client = listener.AcceptTcpClient();
            new Thread(() => {
                using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8)) {
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        if (line.StartsWith("SayIt|")) {
                            Console.WriteLine(line.Substring("SayIt|".Length));
                        }
                    }
                }
                client.Close();
            }).Start();
        }
    }
}
