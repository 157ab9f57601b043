/*
 * Result of waiting for a data connection: timed out or ready.
 */
namespace Cynotor.Vccb.Private;

public interface IDataConnectionAvailable
{
    void IDataConnectionAvailable_Timeout();

    void IDataConnectionAvailable_Ok();
}
