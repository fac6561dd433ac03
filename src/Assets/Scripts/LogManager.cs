/*
 * Sends a mail holding the given body, the device's mac and school ID, and the whole in-memory
 * debug log. Sending runs on a background thread so the game does not wait on SMTP, and send
 * errors are only logged.
 */
using UnityEngine;
using System;
using System.Net.Mail;
using System.Threading;

/// <summary>
/// 把调试日志发邮件给开发者（SMTP，后台线程）
/// </summary>
public class LogManager : MonoBehaviour
{
    public static LogManager instance;

    void Awake()
    {
        instance = this;
    }

    public void sendMail(string subject, string body)
    {
        string server = GameManager.instance.mailServer;
        string to = GameManager.instance.mailTo;
        // The log text is gathered here, before the thread starts.
        string text = body + "\r\nmac: " + Global.mac + "\r\nschool: " + Global.schoolID + "\r\n\r\n" + DebugManager.instance.getLog();
        Thread thread = new Thread(() => { send(server, to, subject, text); });
        thread.IsBackground = true;
        thread.Start();
    }

    void send(string server, string to, string subject, string text)
    {
        try
        {
            // The server setting is host:port split at the last colon, so "mail:587" gives host
            // mail and port 587. The message is sent from and to the same address.
            int colon = server.LastIndexOf(':');
            using (SmtpClient client = new SmtpClient(server.Substring(0, colon), int.Parse(server.Substring(colon + 1))))
            {
                using (MailMessage mail = new MailMessage(to, to, subject, text))
                {
                    client.Send(mail);
                }
            }
            Debug.Log("mail sent: " + subject);
        }
        catch (Exception e)
        {
            Debug.Log("mail error: " + e.Message);
        }
    }
}
