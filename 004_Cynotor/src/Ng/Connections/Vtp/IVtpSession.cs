namespace Cynotor.Ng.Connections.Vtp
{
	/// <summary>
	/// Marks the owner a session is created for (VtpPrivate for the PAS session); no member is
	/// called through it.
	/// </summary>
	public interface IVtpSession
	{
	}
}
