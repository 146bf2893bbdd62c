/*
 * Pairs a PLC string with a selected engine string, both initially empty.
 */
namespace RemotePLC.Models
{
    public class ParametertoSend
    {
        public string PLC = string.Empty;

        public string Selectedengine = string.Empty;
    }
}
