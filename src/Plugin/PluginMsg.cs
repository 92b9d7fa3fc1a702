namespace DorbeVan.Plugin.Manager
{
    /// <summary>
    /// One step's message: the input's name, the result of the last step that gave one, the
    /// step's parameter, the untouched input and the output so far, and the running edition.
    /// </summary>
    public class PluginMsg
    {
        public string Source;
        public string Result;
        public string Parameter;
        public object Input;
        public object Output;
        public int Edition;

        public PluginMsg(string source, string result, string parameter, object input, object output)
        {
            Source = source;
            Result = result;
            Parameter = parameter;
            Input = input;
            Output = output;
        }
    }

    /// <summary>
    /// One audio buffer: BytesRecorded bytes from Offset of Buffer.
    /// </summary>
    public class Wave
    {
        public byte[] Buffer;
        public int Offset;
        public int BytesRecorded;

        public Wave(byte[] buffer, int offset, int bytesRecorded)
        {
            Buffer = buffer;
            Offset = offset;
            BytesRecorded = bytesRecorded;
        }

        /// <summary>
        /// A copy with its own buffer, so a plugin that changes one leaves the other as it was.
        /// </summary>
        public Wave Clone()
        {
            return new Wave((byte[])Buffer.Clone(), Offset, BytesRecorded);
        }
    }
}
