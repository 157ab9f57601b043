using System.Text;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Appends a readable form to a StringBuilder that is shared by the whole message.
    /// </summary>
    public interface IToStringable
    {
        void ToString(ref StringBuilder sb);
    }
}
