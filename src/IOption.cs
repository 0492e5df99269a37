/*
 * Contract for a parsed verb sub-option that runs its own processing.
 */
namespace BlackboxEditor
{
	public interface IOption
	{
		void Execute();
	}
}
