namespace IxbeTo
{
    internal class IxbeToBuildConfiguration    //Not visable for the end user
    {
        public IxbeToBuildConfiguration()    //Dummy constructor
        {}
        /// <summary>
        /// Returned by GetPortTalkClientBuild through PortTalk.
        /// </summary>
        public const string PortTalkClientBuild = "IxbeTo: AT89LP Developer Studio. Blue.";
        /// <summary>
        /// Returned by GetPortTalkBuild through PortTalk.
        /// </summary>
        public const string PortTalkBuild = "IxbeTo. Blue.";
    }
}
