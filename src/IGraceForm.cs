/*
 * Contract for a form that shows balloon text, with or without a caption, and holds a Grace.
 */
namespace Grace {
    public interface IGraceForm {
        void ShowBalloon(string text);
        void ShowBalloon(string caption, string text);
        Grace Grace { get; set; }
    }
}
