namespace RemotePLC.Utilities
{
}
