namespace Assets.Scripts.Data
{
    // Two arrays of values: readers use the read buffer (the indexer) while a new generation is written to the write
    // buffer, and SwapBuffers makes the written values the ones read.
    public class PrimitiveDoubleBuffer<T> where T : struct
    {
        private T[] _readBuffer;
        private T[] _writeBuffer;

        public PrimitiveDoubleBuffer(int length)
        {
            _readBuffer = new T[length];
            _writeBuffer = new T[length];
        }

        public T this[int index]
        {
            get { return _readBuffer[index]; }
            set { _writeBuffer[index] = value; }
        }

        public T GetWriteValue(int index)
        {
            return _writeBuffer[index];
        }

        public void SwapBuffers()
        {
            T[] read = _readBuffer;
            _readBuffer = _writeBuffer;
            _writeBuffer = read;
        }
    }
}
