/*
 * Contract for a page that can be started and stopped.
 */
namespace Veltelio.NextOfKin
{
    public interface IPage
    {
        void Start();

        void Stop();
    }
}
