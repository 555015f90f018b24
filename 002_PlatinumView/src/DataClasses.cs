/*
 * Two holders each pair a ushort H code with a value, an int in Data and a string in StringData.
 * Fields are set only in the constructors, and SetPacket and StringPacket read them back through
 * the getters while serializing.
 */
namespace PlatinumView
{
    //Data object
    //simple object containing an H code, and the data
    public class Data
    {
        private int m_Field;
        private ushort m_HCode;

        public Data(ushort HCode, int Field)
        {
            m_Field = Field;
            m_HCode = HCode;
        }

        public int GetField()
        {
            return m_Field;
        }
        public ushort GetHCode()
        {
            return m_HCode;
        }
    }

    //string data
    public class StringData
    {
        private string m_Field;
        private ushort m_HCode;

        /// <summary>
        /// No checks are made, so a null Field is stored as given and StringPacket.Add then throws
        /// ArgumentNullException when it counts it.
        /// </summary>
        public StringData(ushort HCode, string Field)
        {
            m_Field = Field;
            m_HCode = HCode;
        }

        public string GetField()
        {
            return m_Field;
        }
        public ushort GetHCode()
        {
            return m_HCode;
        }
    }
}
