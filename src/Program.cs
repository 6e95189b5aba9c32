using System;
using System.Windows.Forms;
using log4net.Config;
using Microsoft.Web.Services3.Addressing;
using Microsoft.Web.Services3.Messaging;

namespace Grace {
    /// <summary>
    /// Starts Grace with its main window, SOAP endpoint and BlackBerry listener, or one of the
    /// test forms named on the command line.
    /// </summary>
    static class Program {
        [STAThread]
        static void Main(string[] args) {
            BasicConfigurator.Configure();
            string form = args.Length > 0 ? args[0] : "";
            if (form == "Exercise22") {
                Application.Run(new Exercise22());
            } else if (form == "Exercise23") {
                Application.Run(new Exercise23());
            } else {
                Exercise28 mainForm = new Exercise28();
                new Grace("data", mainForm);
                SoapReceivers.Add(new EndpointReference(new Uri("http://localhost:8081/GraceService")), typeof(GraceService));
                new BlackBerryService();
                Application.Run(mainForm);
            }
        }
    }
}
