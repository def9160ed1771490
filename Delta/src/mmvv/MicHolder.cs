namespace mmvv
{
    /// <summary>
    /// One microphone slot as the server lists it: the holder's user id (0 when free) and the
    /// application's user id bytes. MMVVEngine keeps them as MicHolder_ with the id as text.
    /// </summary>
    public class MicHolder
    {
        public uint user_id;
        public byte[] app_user_id;
    }
}//namespace mmvv
