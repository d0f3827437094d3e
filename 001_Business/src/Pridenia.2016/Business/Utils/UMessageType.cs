namespace Business.Utils
{
    public enum UMessageType
    {
        Error = -2,
        Fault = -1,
        Success = 0
    }
}
