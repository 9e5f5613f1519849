/*
 * Mail authentication modes, send methods and SMTP ports; each SmtpPort member's value is its port
 * number.
 */
namespace DorteRen.Database.Email
{
    public enum CdoProtocolsAuthentication
    {
        Anonymous = 0,
        Basic = 1,
        NTLM = 2,
    }

    public enum CdoSendUsing
    {
        Pickup = 1,
        Port = 2,
    }

    public enum SmtpPort
    {
        Port25 = 25,
        Port465 = 465,
        Port587 = 587,
    }
}
