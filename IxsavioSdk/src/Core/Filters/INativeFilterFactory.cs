/*
 * Declares the factory that creates new native IIR filter instances.
 */
namespace Ixsavio.Sdk.Core.Filters
{
    public interface INativeFilterFactory
    {
        INativeFilter CreateFilter();
    }
}
