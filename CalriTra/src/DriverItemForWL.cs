using DFPBridge;

namespace CalriTra
{
    /// <summary>
    /// A driver sent to the ignore list: the bridge's request shape under the app's name.
    /// </summary>
    public class DriverItemForWL : DriverItemForRequest
    {
    }
}
