namespace DeviceManager.Model
{
    /// <summary>
    /// One entry of the NIC combo box: strIP is the interface's IPv4 address, or "Any IPv4".
    /// </summary>
    public class NicData
    {
        public string strIP { get; set; }
        public string strName { get; set; }

        public override string ToString()
        {
            return strName;
        }
    }
}
