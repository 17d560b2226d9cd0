// Stands in for the ERP application server: the OK/Cancel and Yes/No/Cancel questions that 009 asks.
namespace Noris.Srv
{
    public static partial class ModalWindows
    {
        /// <summary>Asks an OK/Cancel question; returns the index of the button (0 OK, 1 Cancel).</summary>
        public static int OkCancel(int defaultAnswer, string text) => Answer(text, defaultAnswer);

        /// <summary>Asks a Yes/No/Cancel question; returns the index of the button (0 yes, 1 no, 2 cancel).</summary>
        public static int YesNoCancel(int defaultAnswer, string text) => Answer(text, defaultAnswer);
    }
}
