// Stand-ins for Plato's programs and what they drive: iTunes (Music), the monitor and power
// (Misc), Google, the mail server (Email) and the sound mixer (Volume).
using System;
using System.IO;
using System.Threading;
using Plato.Core;

namespace Plato.Programs {
    public interface IMediaController {
        void StartedPlaying();
        void StartedPlayingPodcast();
        void StoppedPlayingPodcast();
    }

    public interface IMonitorController {
        void TurnMonitorOff();
        void DoNotTurnMonitorOff();
        void GoToSuspendMode();
    }

    /// <summary>
    /// Stands in for iTunes: the play, podcast and stop programs only change its state.
    /// </summary>
    public static class Music {
        private static IMediaController controller;
        private static bool running;
        private static bool playing;

        public static void Initialize(IMediaController mediaController) {
            controller = mediaController;
            PlatoInstance.Functions["itunes_play"] = () => {
                running = playing = true;
                controller.StartedPlaying();
            };
            PlatoInstance.Functions["itunes_podcast"] = () => {
                running = playing = true;
                controller.StartedPlayingPodcast();
            };
            PlatoInstance.Functions["itunes_stop"] = Stop;
        }

        public static bool iTunesIsRunning() {
            return running;
        }

        public static bool iTunesIsPlaying() {
            return playing;
        }

        public static void Stop() {
            playing = false;
            controller.StoppedPlayingPodcast();
        }
    }

    public static class Misc {
        public static void Initialize(IMonitorController controller) {
            PlatoInstance.Functions["monitor_off"] = controller.TurnMonitorOff;
            PlatoInstance.Functions["monitor_on"] = controller.DoNotTurnMonitorOff;
            PlatoInstance.Functions["suspend"] = controller.GoToSuspendMode;
        }
    }

    public static class Google {
        private static IMediaController controller;

        public static void Initialize(IMediaController mediaController) {
            controller = mediaController;
        }
    }

    /// <summary>
    /// Stands in for the sound mixer: it keeps and logs the level.
    /// </summary>
    public static class Volume {
        private static int level;

        public static void SetVolume(int newLevel) {
            level = newLevel;
            Console.WriteLine("Volume: " + level);
        }
    }

    public class PendingQuestion {
        public PendingQuestion(IEntity to) {
            To = to;
        }

        public IEntity To { get; private set; }
    }

    public class QuestionAnsweredEventArgs : EventArgs {
        public QuestionAnsweredEventArgs(PendingQuestion pendingQuestion, string answer) {
            PendingQuestion = pendingQuestion;
            Answer = answer;
        }

        public PendingQuestion PendingQuestion { get; private set; }
        public string Answer { get; private set; }
    }

    /// <summary>
    /// Stands in for the mail server: a reply is a file "&lt;entity id&gt;.txt" dropped into the
    /// folder "mail". It is read, deleted and raised as QuestionAnswered on the thread that
    /// called Initialize.
    /// </summary>
    public static class Email {
        public static event EventHandler QuestionAnswered;

        private static PlatoInstance plato;
        private static SynchronizationContext context;
        private static Timer timer;

        public static void Initialize(PlatoInstance platoInstance) {
            plato = platoInstance;
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            Directory.CreateDirectory("mail");
            if (timer == null) {
                timer = new Timer(CheckMail, null, 1000, 1000);
            }
        }

        private static void CheckMail(object state) {
            foreach (var file in Directory.GetFiles("mail", "*.txt")) {
                string answer;
                try {
                    answer = File.ReadAllText(file).Trim();
                    File.Delete(file);
                } catch (IOException) {
                    continue;
                }
                var to = plato.Brain.Get(Path.GetFileNameWithoutExtension(file));
                if (to == null) {
                    Console.WriteLine("Mail from an unknown entity: " + file);
                    continue;
                }
                var args = new QuestionAnsweredEventArgs(new PendingQuestion(to), answer);
                context.Post(_ => {
                    var handler = QuestionAnswered;
                    if (handler != null) {
                        handler(null, args);
                    }
                }, null);
            }
        }
    }
}
