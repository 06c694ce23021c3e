/*
 * Disposable position source exposing the current Position, a PositionChanged event, and start and
 * stop of updates.
 */
using System;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
    public interface IPositionService : IDisposable
    {
        Position Position { get; }

        event EventHandler PositionChanged;

        Task StartPositionUpdateAsync();

        void StopPositionUpdate();
    }
}
