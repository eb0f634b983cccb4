/*
 * Ticked runner contract with Enter, Exit, Pause, Resume and a Done flag.
 */
namespace pure.ticker
{
	public interface IRunner : ITicker
	{
		void Enter();

		void Exit();

		void Pause();

		void Resume();

		bool Done { get; }
	}
}
