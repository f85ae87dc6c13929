namespace TorsaRen.Data
{
    /// <summary>
    /// A value of the controller: FromData reads the bytes of its reply, ToData gives the bytes to write.
    /// </summary>
    public interface IBaseData
    {
        void FromData(byte[] Data);
        byte[] ToData();
        string ValueText { get; }
    }
}
