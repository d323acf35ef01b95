/*
 * Delegate signatures for the log, error, message and caller-ID events, each taking a sender and
 * its own argument type.
 */
namespace DrariVik.EldaVel
{
    public delegate void SocketLogHandler(object sender, SocketLogEventArgs e);
    public delegate void ErrorLogHandler(object sender, ErrorLogEventArgs e);
    public delegate void MessageThrowHandler(object sender, MessageThrowArgs e);
    public delegate void CallerIDHandler(object sender, CallerIDArgs e);
}
