using System.Threading.Tasks;

namespace Ixsavio.Sdk.Features
{
    /// <summary>
    /// A device whose active noise cancelling can be read and switched.
    /// </summary>
    public interface IActiveNoiseCanceling
    {
        Task<bool> GetNoiseCancellingAsync();

        Task SetNoiseCancellationAsync(bool value);
    }
}
