namespace Lorronex.Vs.Php.RemoteServices
{
	/// <summary>
	/// The data connection mode that the options XML picks, e.g.
	/// &lt;Options&gt;&lt;FtpConnectionType&gt;Active&lt;/FtpConnectionType&gt;&lt;/Options&gt;.
	/// </summary>
	public enum FtpConnectionType
	{
		Active,
		Passive
	}
}
