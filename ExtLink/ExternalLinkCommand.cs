namespace ExtLink
{
    /// <summary>
    /// Specifies an external link command.
    /// </summary>
    internal enum ExternalLinkCommand
    {
        // 0000 Send archive signal
        T0000 = (int)ExternalLinkCommandType.Transmit * 10000,
        R0000 = (int)ExternalLinkCommandType.Response * 10000,

        // 0001 Query video status
        R0001 = (int)ExternalLinkCommandType.Response * 10000 + 1,

        // 0100 Query machine status
        T0100 = (int)ExternalLinkCommandType.Transmit * 10000 + 100,
        R0100 = (int)ExternalLinkCommandType.Response * 10000 + 100,

        // 0101 Turn light on/off
        R0101 = (int)ExternalLinkCommandType.Response * 10000 + 101,

        // 0200 Face verification request
        T0200 = (int)ExternalLinkCommandType.Transmit * 10000 + 200,
        R0200 = (int)ExternalLinkCommandType.Response * 10000 + 200,

        // 0201 Face authentication
        R0201 = (int)ExternalLinkCommandType.Response * 10000 + 201,

        // 0202 Send authentication result
        R0202 = (int)ExternalLinkCommandType.Response * 10000 + 202,

        // 0203 Capture face and send result
        R0203 = (int)ExternalLinkCommandType.Response * 10000 + 203,

        // 0300 Send matched card
        T0300 = (int)ExternalLinkCommandType.Transmit * 10000 + 300,
        R0300 = (int)ExternalLinkCommandType.Response * 10000 + 300,

        // 0400 Send machine supported information
        T0400 = (int)ExternalLinkCommandType.Transmit * 10000 + 400,
        R0400 = (int)ExternalLinkCommandType.Response * 10000 + 400,

        // 0500 Select image preview frame rate
        T0500 = (int)ExternalLinkCommandType.Transmit * 10000 + 500,
        R0500 = (int)ExternalLinkCommandType.Response * 10000 + 500,

        // 0600-06XX Capture images
        T0600 = (int)ExternalLinkCommandType.Transmit * 10000 + 600,
        R0600 = (int)ExternalLinkCommandType.Response * 10000 + 600,
        R06XX = R0600 + 1,

        // 0700 Obtain access permissions
        T0700 = (int)ExternalLinkCommandType.Transmit * 10000 + 700,
        R0700 = (int)ExternalLinkCommandType.Response * 10000 + 700,

        // 0800 Set open time
        T0800 = (int)ExternalLinkCommandType.Transmit * 10000 + 800,
        R0800 = (int)ExternalLinkCommandType.Response * 10000 + 800,

        // 0900 Obtain falling-edge signal
        T0900 = (int)ExternalLinkCommandType.Transmit * 10000 + 900,
        R0900 = (int)ExternalLinkCommandType.Response * 10000 + 900,

        // 1000 Clear cache
        T1000 = (int)ExternalLinkCommandType.Transmit * 10000 + 1000,
        R1000 = (int)ExternalLinkCommandType.Response * 10000 + 1000,

        // 1100-11XX Existing database operations
        T1100 = (int)ExternalLinkCommandType.Transmit * 10000 + 1100,
        R1100 = (int)ExternalLinkCommandType.Response * 10000 + 1100,
        R1199 = R1100 + 99,
        R11XX = R1100 + 1,

        // 1200 Prohibit night scene detection
        T1200 = (int)ExternalLinkCommandType.Transmit * 10000 + 1200,
        R1200 = (int)ExternalLinkCommandType.Response * 10000 + 1200,

        // 1300 Obtain track information
        T1300 = (int)ExternalLinkCommandType.Transmit * 10000 + 1300,
        R1300 = (int)ExternalLinkCommandType.Response * 10000 + 1300,

        // 1400 Obtain image size
        T1400 = (int)ExternalLinkCommandType.Transmit * 10000 + 1400,
        R1400 = (int)ExternalLinkCommandType.Response * 10000 + 1400,

        // 1500 Query recognition algorithm version
        T1500 = (int)ExternalLinkCommandType.Transmit * 10000 + 1500,
        R1500 = (int)ExternalLinkCommandType.Response * 10000 + 1500,

        // 1600 Restart
        T1600 = (int)ExternalLinkCommandType.Transmit * 10000 + 1600,
        R1600 = (int)ExternalLinkCommandType.Response * 10000 + 1600,

        // 1601 Data transmission
        T1601 = (int)ExternalLinkCommandType.Transmit * 10000 + 1601,
        R1601 = (int)ExternalLinkCommandType.Response * 10000 + 1601,

        // 1700 Set data encryption
        T1700 = (int)ExternalLinkCommandType.Transmit * 10000 + 1700,
        R1700 = (int)ExternalLinkCommandType.Response * 10000 + 1700,

        // 1800 Face registration verification
        T1800 = (int)ExternalLinkCommandType.Transmit * 10000 + 1800,
        R1800 = (int)ExternalLinkCommandType.Response * 10000 + 1800,

        // 1900 Set snapshot threshold
        T1900 = (int)ExternalLinkCommandType.Transmit * 10000 + 1900,
        R1900 = (int)ExternalLinkCommandType.Response * 10000 + 1900,

        // 2000 Snapshot comparison
        T2000 = (int)ExternalLinkCommandType.Transmit * 10000 + 2000,
        R2000 = (int)ExternalLinkCommandType.Response * 10000 + 2000,

        // 2001 Remote study
        R2001 = (int)ExternalLinkCommandType.Response * 10000 + 2001,

        // 2100 Facial pass status
        T2100 = (int)ExternalLinkCommandType.Transmit * 10000 + 2100,
        R2100 = (int)ExternalLinkCommandType.Response * 10000 + 2100,

        // 2200 Image frame rate
        T2200 = (int)ExternalLinkCommandType.Transmit * 10000 + 2200,
        R2200 = (int)ExternalLinkCommandType.Response * 10000 + 2200,

        // 2300 Network status
        T2300 = (int)ExternalLinkCommandType.Transmit * 10000 + 2300,
        R2300 = (int)ExternalLinkCommandType.Response * 10000 + 2300,

        // 3000 Gateway setting
        T3000 = (int)ExternalLinkCommandType.Transmit * 10000 + 3000,
        R3000 = (int)ExternalLinkCommandType.Response * 10000 + 3000,

        // 9990 Firmware upgrade
        T9990 = (int)ExternalLinkCommandType.Transmit * 10000 + 9990,

        // 9993 Authorization verification
        T9993 = (int)ExternalLinkCommandType.Transmit * 10000 + 9993,
        R9993 = (int)ExternalLinkCommandType.Response * 10000 + 9993,

        // 9999 Debugging command
        T9999 = (int)ExternalLinkCommandType.Transmit * 10000 + 9999
    }
}
