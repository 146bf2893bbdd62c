namespace RemotePLC.Models
{
    /// <summary>
    /// Held by ClickPLC and MonitorItem; no member is used yet (ColorCodes holds the colours).
    /// </summary>
    public class ResourcesColor
    {
    }
}
