/*
 * Turns text into speech by rewriting it word by word into a form that reads aloud better and
 * sending the result to a local speech server over TCP. Speak splits the text on spaces, passes
 * each word and the word before it to SpeechHints, restores any trailing comma, and logs the input
 * next to the rewritten text. SpeechHints applies the first rule that matches: spaced-out phone
 * digits, email addresses, A.M. after a clock time, lowercasing one all-caps word, and a zero
 * before a leading decimal point.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using log4net;

namespace Grace {
    public class ExpressivoVoice {
        private static ILog log = LogManager.GetLogger(typeof(ExpressivoVoice));

        public static void Speak(string rawText) {
            // split text into words
            var words = rawText.Split(new char[] { ' ' });

            // process each word
            var text = "";
            string prevWord = null;
            bool hasComma = false;
            foreach (var origWord in words) {
                var word = origWord;

                // A trailing comma is removed before the hints so patterns such as phone numbers
                // still match, and it is put back after the rewritten word; for example,
                // '555-1234,' becomes '5 5 5 1 2 3 4,'.
                if (word.EndsWith(",")) {
                    word = word.Substring(0, word.Length - 1);
                    hasComma = true;
                }

                text += SpeechHints(word, prevWord);
                if (hasComma) {
                    text += ",";
                    hasComma = false;
                }
                text += " ";
                // prevWord keeps the comma-stripped original word rather than the rewritten text,
                // so in '10:30 am' the word am is still seen as following a time.
                prevWord = word;
            }
            
            // final output
            if (text != rawText) {
                log.Info("Speak: " + text + " (" + rawText + ")");
            } else {
                log.Info("Speak: " + text);
            }

            // A new connection per call, sending one UTF-8 line "SayIt|<text>\r\n" to port 17024
            // on the loopback address, closed again once sent.
            var sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            var serverAddr = IPAddress.Parse("127.0.0.1");
            var endPoint = new IPEndPoint(serverAddr, 17024);
            var send_buffer = Encoding.UTF8.GetBytes("SayIt|" + text + "\r\n");
            try {
                sock.Connect(endPoint);
                sock.Send(send_buffer);
            } catch (Exception e) {
                log.Error("Couldn't connect to Expressivo: " + e.Message, e);
            } finally {
                sock.Close();
            }
        }

        public static string SpeechHints(string word, string prevWord) {
            // ten digit phone number with area code
            var match = System.Text.RegularExpressions.Regex.Match(word, @"(\d)(\d)(\d)-(\d)(\d)(\d)-(\d)(\d)(\d)(\d)");
            if (match.Success) {
                word = match.Groups[1] + " " + match.Groups[2] + " " + match.Groups[3] + 
                       " " + match.Groups[4] + " " + match.Groups[5] + " " + match.Groups[6] + 
                       " " + match.Groups[7] + " " + match.Groups[8] + " " + match.Groups[9] +
                       " " + match.Groups[10];
                return word;
            }

            // seven digit phone number
            match = System.Text.RegularExpressions.Regex.Match(word, @"(\d)(\d)(\d)-(\d)(\d)(\d)(\d)");
            if (match.Success) {
                word = match.Groups[1] + " " + match.Groups[2] + " " + match.Groups[3] +
                       " " + match.Groups[4] + " " + match.Groups[5] + " " + match.Groups[6] +
                       " " + match.Groups[7];
                return word;
            }

            // email address
            match = System.Text.RegularExpressions.Regex.Match(word, @"(.+)@(.+)");
            // The greedy first group splits at the last @, and one specific domain is respelled
            // with a hyphen before ' at ' joins the two parts.
            if (match.Success) {
                var site = match.Groups[2].Value;
                if (site == "gmail.com") {
                    site = "G-mail.com";
                }
                word = match.Groups[1] + " at " + site;
                return word;
            }

            // am/AM -> A.M.
            if (word == "am" && prevWord != null) {
                match = System.Text.RegularExpressions.Regex.Match(prevWord, @"(\d\d?:\d\d)");
                if (match.Success) {
                    word = "A.M.";
                    return word;
                }
            }

            // PAM -> pam
            if (word == "PAM") {
                return "pam";
            }

            // A leading point gains a zero, so '.75' is read as '0.75'.
            if (word.StartsWith(".")) {
                var newWord = "0." + word.Substring(1, word.Length - 1);
                return newWord;
            }

            return word;
        }
    }
}
