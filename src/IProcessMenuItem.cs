/*
 * Declares an interface with no members, so it adds only a type.
 */
namespace WindowsProcessesManager {
	public interface IProcessMenuItem {
	}
}
