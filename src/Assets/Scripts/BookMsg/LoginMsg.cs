/*
 * Holds the login message types. ReqLogin writes the header, then its seven fields in declared
 * order, then has packTail patch length and check code. ConfigInfo and BagInfo are plain holders
 * with no read or write code here.
 */
namespace BookMsg
{
    // 配置信息（登录时下发，如 answerTimeLower、antiAddiction）
    public class ConfigInfo
    {
        public string key = string.Empty;
        public string value = string.Empty;
    }

    // 背包物品
    public class BagInfo
    {
        public uint itemID;
        public uint itemCount;
    }

    // 发送消息格式（龙猫人登录）
    public class ReqLogin : MsgHead
    {
        public byte action;                         // 登录方式 LoginPanel.LoginWay
        public string code = string.Empty;          // 账号或二维码
        public string pwd = string.Empty;           // MD5
        public uint schoolID;
        public string platform = string.Empty;
        public string machineCode = string.Empty;   // mac
        public string version = string.Empty;

        public ReqLogin()
        {
            protocol_id = 2000;
        }
        /// <summary>
        /// ReqLogin does not override getData, so a message built from bytes fills only the header,
        /// including protocol_id. Its login fields keep their defaults.
        /// </summary>
        public ReqLogin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(action);
            ba.write(code);
            ba.write(pwd);
            ba.write(schoolID);
            ba.write(platform);
            ba.write(machineCode);
            ba.write(version);
            packTail(ba);
        }
    }
}
