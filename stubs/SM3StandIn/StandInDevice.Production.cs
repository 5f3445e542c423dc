// Stand-in for an SM3 device: the commands of production mode (password, sensor parameters,
// clock, display values, USB test).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SM3StandIn
{
    public partial class StandInDevice
    {
        private readonly string m_password;

        private byte[] answerProductionCommand(int command, BinaryReader request, byte[] data)
        {
            switch (command)
            {
                default:
                    return result(RESULT_NOT_FOUND);
            }
        }
    }
}
