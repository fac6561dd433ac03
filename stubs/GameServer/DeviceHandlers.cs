// A plain stand-in for the real game server: the handlers of the devices: machine registration,
// fingerprint registration and the face images the client uploads by FTP. Faces are read from FaceFolder, the
// folder the FTP stand-in (stubs/ftp.py) writes "pic/" to; a face is the SHA-256 of the image file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace GameServer
{
    public partial class Server
    {
        // where the uploaded face images are (<userID>.jpg registered faces, <random>.jpg faces to look up)
        public string FaceFolder = Path.Combine(Path.GetTempPath(), "book-servers", "ftp", "pic");

        Dictionary<uint, string> faces = new Dictionary<uint, string>();   // userID -> SHA-256 of the registered face

        string face(string name)
        {
            string file = Path.Combine(FaceFolder, name + ".jpg");
            return File.Exists(file) ? Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(file))) : null;
        }

        // ReqRegMac -> RecRegMac: registers the machine code (macNew replaces mac when set) in the school;
        // schoolID 0 when the school id is not the school's
        void regMac(Client c, Reader r)
        {
            string mac = r.Str();
            string macNew = r.Str();
            uint schoolID = r.U32();
            Machine m = null;
            string code = macNew.Length > 0 ? macNew : mac;
            if (schoolID == state.school.id && code.Length > 0)
            {
                m = state.machine(mac) ?? state.machine(code);
                if (m == null)
                {
                    m = new Machine();
                    state.school.machines.Add(m);
                }
                m.mac = code;
            }
            ByteArray ba = frame(22401);
            ba.write(m != null ? state.school.id : 0u);
            ba.write(m != null ? m.mac : string.Empty);
            ba.write(m != null ? m.specialFlag : (byte)0);
            send(c, ba);
        }

        // ReqRegFinger -> RecRegFinger: the template becomes the user's fingerprint; result 0 ok, 1 failed
        void regFinger(Client c, Reader r)
        {
            User u = state.user(r.U32());
            r.Str();
            r.Str();
            string template = r.Str();
            bool ok = u != null && template.Length > 0;
            if (ok)
            {
                u.finger = template;
                u.fingerFlag = 1;
            }
            ByteArray ba = frame(22402);
            ba.write((byte)(ok ? 0 : 1));
            ba.write(ok ? "指纹录入成功" : "指纹录入失败");
            send(c, ba);
        }

        // ReqFaceLivenessLogin -> RecFaceLivenessLogin: the uploaded <userID>.jpg becomes the user's face
        void faceLiveness(Client c, Reader r)
        {
            User u = state.user(r.U32());
            string hash = u != null ? face(u.userID.ToString()) : null;
            if (hash != null)
            {
                faces[u.userID] = hash;
            }
            ByteArray ba = frame(14000);
            ba.write((byte)(hash != null ? 0 : 1));
            ba.write(hash != null ? string.Empty : "没有图像");
            send(c, ba);
        }

        // ReqFaceDetectLogin -> RecFaceDetectLogin: the users of the school whose registered face is the uploaded image;
        // result 1 when there is no such image
        void faceDetect(Client c, Reader r)
        {
            string hash = face(r.Str());
            uint schoolID = r.U32();
            List<User> list = hash == null || schoolID != state.school.id ? new List<User>() : state.users.FindAll(u => faces.TryGetValue(u.userID, out string f) && f == hash);
            ByteArray ba = frame(14002);
            ba.write((byte)(hash != null ? 0 : 1));
            writeUsers(ba, list);
            send(c, ba);
        }
    }
}
