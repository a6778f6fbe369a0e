/*
 * Delegate shapes for progress and status notifications, each returning an int.
 */
namespace AlnoZa.DVSDVDCreator
{
	public delegate int OnProgressCallback(double dProgress);

	public delegate int OnStatusCallback(int nStatus, int nError);
}
