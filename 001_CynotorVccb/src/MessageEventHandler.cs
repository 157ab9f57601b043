/*
 * Internal event delegate taking a sender and MessageEventArgs.
 */
namespace Cynotor.Vccb
{
    internal delegate void MessageEventHandler(object sender, MessageEventArgs e);
}
