/*
===============================================================================
 Class : IniCommand
===============================================================================
*/


namespace Firmware
{
    /// <summary>
    /// Holds, without change after construction, a command byte array, the response string expected
    /// back and an optional comment. The firmware updater's SendCommands sends Command to the
    /// reader and passes Response as the expected hex reply. A reply that does not match makes that
    /// command, and the whole command list, fail.
    /// </summary>
    class IniCommand
    {
        readonly byte[] _command;
        /// <summary>
        /// Both constructors overwrite this initializer, so Response holds whatever the caller
        /// passed, null included.
        /// </summary>
        readonly string _response = "";
        /// <summary>
        /// Stays "" when the two-argument constructor is used.
        /// </summary>
        readonly string _comment = "";

        /*
        ===============================================================================
         Constructor
        ===============================================================================
        */
        public IniCommand(byte[] command, string response, string comment)
        {
            _command = command;
            _response = response;
            _comment = comment;
        }

        /*
        ===============================================================================
         Constructor
        ===============================================================================
        */
        public IniCommand(byte[] command, string response)
        {
            _command = command;
            _response = response;
        }

        /*
        ===============================================================================
         Property: Command
        ===============================================================================
        */
        public byte[] Command
        {
            // Returns the stored array itself, so changing its bytes changes what is sent later.
            get { return _command; }
        }

        /*
        ===============================================================================
         Property: Response
        ===============================================================================
        */
        public string Response
        {
            // Compared as a hex string against the reply bytes, for example "9000" for a plain
            // success status.
            get { return _response; }
        }

        /*
        ===============================================================================
         Property: Comment
        ===============================================================================
        */
        public string Comment
        {
            get { return _comment; }
        }
    }
}
