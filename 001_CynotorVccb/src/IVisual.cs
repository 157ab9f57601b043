/*
 * UI hooks for message boxes, the main screen, and the active-call screen per call kind.
 */
using Cynotor.Vccb.Session.Call;

namespace Cynotor.Vccb
{
    public interface IVisual
    {
        void MessageBox(string Title, string Content);

        void ConnectErrorMessageBox(string Title, string Content);

        void ShowMainScreen();

        void ShowActiveCallScreen(Voip call);

        void ShowActiveCallScreen(Callback call);
    }
}
