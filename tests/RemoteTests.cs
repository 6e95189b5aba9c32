/*
 * Checks Grace's remote front ends against the shipped data: the SOAP service, the phone service,
 * a raw audio connection on port 8082 and the Expressivo speech hints. Each test gets a fresh
 * Grace from GraceTest, but one phone service is shared by all of them. Tests run one at a time,
 * so the static state they touch is not raced.
 */
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Grace.Tests {
    public class RemoteTests : GraceTest {
        /// <summary>
        /// Static, so the constructor's null check builds the phone service once, even though each
        /// test constructs a new RemoteTests.
        /// </summary>
        private static BlackBerryService phone;

        public RemoteTests() {
            if (phone == null) {
                phone = new BlackBerryService();
            }
        }

        [Fact]
        public void SoapExecuteAnswersQuestionsAndCommands() {
            var service = new GraceService();
            // Unknown subjects answer "?", statements answer "Done" and become answerable at once,
            // and text that is neither answers an empty string.
            Assert.Equal(new[] { "Sam Smith is a person." }, service.Execute("Who is Sam?"));
            Assert.Equal(new[] { "?" }, service.Execute("what is zzz?"));
            Assert.Equal(new[] { "Done" }, service.Execute("Spot is a dog"));
            Assert.Equal(new[] { "spot is a dog." }, service.Execute("who is Spot?"));
            Assert.Equal(new[] { "" }, service.Execute("hello there"));
        }

        [Fact]
        public void SoapExecuteReportsFailures() {
            // Plato is static, so the finally block must restore it or later tests would run
            // without a Plato instance.
            GraceService.Plato = null;
            try {
                Assert.StartsWith("ERROR: ", new GraceService().Execute("who is Sam?")[0]);
            } finally {
                GraceService.Plato = grace.PlatoInstance;
            }
        }

        [Fact]
        public void PhoneRepliesToQuestionsAndCommands() {
            Assert.Equal("Sam Smith is a person.", phone.Execute("who is Sam"));
            Assert.Equal("?", phone.Execute("what is zzz"));
            Assert.Equal("?", phone.Execute("where is Sam"));
            Assert.Equal("Done", phone.Execute("Lassie is a dog"));
            // A fact told over the phone is not answered until Confirm is called on the Plato
            // instance.
            Assert.Equal("", phone.Execute("who is Lassie"));
            grace.PlatoInstance.Confirm();
            Assert.Equal("Lassie is a dog.", phone.Execute("who is Lassie"));
        }

        [Fact]
        public void PhoneAudioIsAnsweredWithTheConversionError() {
            using (var client = new TcpClient("127.0.0.1", 8082)) {
                var stream = client.GetStream();
                var audio = Encoding.ASCII.GetBytes("#!AMR\n<EOF>");
                stream.Write(audio, 0, audio.Length);
                var reply = "";
                var buffer = new byte[4096];
                int read;
                // Read returns 0 only when the server closes the connection, so this loop collects
                // the whole reply.
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
                    reply += Encoding.UTF8.GetString(buffer, 0, read);
                }
                Assert.StartsWith("ERROR: ", reply);
                // The reply is expected to end in an EOT character.
                Assert.EndsWith("\u0004", reply);
            }
        }

        [Fact]
        public void SpeechHintsSpellOutNumbersMailAndTimes() {
            Assert.Equal("5 5 5 1 2 3 4 5 6 7", ExpressivoVoice.SpeechHints("555-123-4567", null));
            Assert.Equal("5 5 5 1 2 3 4", ExpressivoVoice.SpeechHints("555-1234", null));
            Assert.Equal("bob at G-mail.com", ExpressivoVoice.SpeechHints("bob@gmail.com", null));
            Assert.Equal("ann at example.org", ExpressivoVoice.SpeechHints("ann@example.org", null));
            // "am" turns into "A.M." only when the second argument is a time such as "9:30"; with
            // "I" or null it stays as it is.
            Assert.Equal("A.M.", ExpressivoVoice.SpeechHints("am", "9:30"));
            Assert.Equal("am", ExpressivoVoice.SpeechHints("am", "I"));
            Assert.Equal("am", ExpressivoVoice.SpeechHints("am", null));
            Assert.Equal("pam", ExpressivoVoice.SpeechHints("PAM", null));
            Assert.Equal("0.5", ExpressivoVoice.SpeechHints(".5", null));
        }

        [Fact]
        public void SpeakSendsTheHintedText() {
            using (var speaker = new Speaker()) {
                // Speaker listens on loopback port 17024, runs the action, then reads until the
                // connection closes and drops the last two characters.
                Assert.Equal("SayIt|Call 5 5 5 1 2 3 4 5 6 7, or bob at G-mail.com at 9:30 A.M. ",
                             speaker.Said(() => ExpressivoVoice.Speak("Call 555-123-4567, or bob@gmail.com at 9:30 am")));
            }
        }
    }
}
