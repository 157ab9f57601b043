/*
 * RTP test callbacks: force-VTP flag, failure, or success.
 */
namespace Cynotor.Vccb.Private;

public interface ITestRtp
{
    void ITestRtp_ForceVTP( bool forceVTP );

    void ITestRtp_Failed();

    void ITestRtp_Ok();
}
