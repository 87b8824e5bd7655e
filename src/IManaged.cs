namespace WindowsProcessesManager {
	/// <summary>
	/// An item under management, checked on every pass of the check timer.
	/// </summary>
	public interface IManaged {
		void Check(WpmCore wpm);
	}
}
