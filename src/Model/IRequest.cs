namespace VelraTro.Model
{
    /// <summary>
    /// A request sent to the platform.
    /// </summary>
    public interface IRequest
    {
    }
}
