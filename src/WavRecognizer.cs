using System;

namespace Grace {
    /// <summary>
    /// Hands on what CommandLineRecognizer wrote for a phone's audio: Recognition with the phrase
    /// heard, if any, then Done.
    /// </summary>
    public class WavRecognizer {
        public class RecognitionEventArgs : EventArgs {
            private string recognizedString;

            public RecognitionEventArgs(string recognizedString) {
                this.recognizedString = recognizedString;
            }

            public string RecognizedString {
                get { return recognizedString; }
            }
        }

        public event EventHandler Recognition;
        public event EventHandler Done;

        public void Recognize(string recognizerOutput) {
            string phrase = recognizerOutput.Trim();
            if (phrase != "" && Recognition != null) {
                Recognition(this, new RecognitionEventArgs(phrase));
            }
            if (Done != null) {
                Done(this, EventArgs.Empty);
            }
        }
    }
}
