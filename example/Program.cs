// The example host: does the host's part of the video-wall control system and no more. It
// attaches to VmgCtrlMan, logs in with one gateway, a video wall and a decoder server under it,
// sends two wall requests once the login reply has come, and logs out. With "stay" it stays logged
// in and sets the wall mode again at each Enter, until q or the end of input.
//   dotnet run --project example -- address port [stay]
using System;
using System.Threading;
using CommonLib;
using CommonLib.Channels;
using CommonLib.IManager;
using CommonLib.SVM;
using DllVmgCtrlMan;

namespace Example
{
    class HostInput : IManInput
    {
        public AutoResetEvent m_hResponse = new AutoResetEvent(false);

        public MAN_TYPE ManType { get { return MAN_TYPE.SYSTEMINTERFACE; } }

        public int OnResponse(RequestObj ResObj)
        {
            Console.WriteLine("[Host] reply {0}/{1} seq={2} {3}", ResObj.m_nCommand, ResObj.m_nSubCommand, ResObj.m_nSeqID, ResObj.m_nResCode);
            // 게이트웨이가 보낸 값은 마지막 데이터
            object data = ResObj.m_lstData.Count > 0 ? ResObj.m_lstData[ResObj.m_lstData.Count - 1] : null;
            if (data is WallInfo)
                Console.WriteLine("[Host]   wall {0} mode {1}", ((WallInfo)data).m_WallUuid, ((WallInfo)data).m_nWallMode);
            else if (data is VmgCameraItem)
                Console.WriteLine("[Host]   wall {0} camera {1}", ((VmgCameraItem)data).m_WallUuid, ((VmgCameraItem)data).m_CameraItem.m_CameraUuid);
            m_hResponse.Set();
            return Result.OK;
        }

        public int OnEvent(EventObj EvtObj)
        {
            if (EvtObj.m_nCommand == EVENT_TYPE.CLIENTINTERFACE)
                Console.WriteLine("[Host] event {0}/{1} gateway {2}", EvtObj.m_nCommand, EvtObj.m_nSubCommand, EvtObj.m_Uuid);
            else
                Console.WriteLine("[Host] event {0} with {1}", EvtObj.m_nCommand, EvtObj.m_lstData[0].GetType().Name);
            return Result.OK;
        }
    }

    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example address port");
                return 2;
            }

            HostInput input = new HostInput();
            VmgCtrlMan man = new VmgCtrlMan();
            man.AcceptInput(input);
            man.StartService();

            Vmg vmg = new Vmg();
            vmg.NetInfo.SetAddress(ADDRESS_TYPE.REMOTE, args[0], ushort.Parse(args[1]));
            VideoWall wall = new VideoWall();
            wall.m_ParentUuid = vmg.Uuid;
            DecoderServer decoder = new DecoderServer();
            decoder.m_ParentUuid = vmg.Uuid;

            RequestObj login = new RequestObj(REQ_TYPE.ADD_OBJECT);
            login.m_nSubCommand = SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING;
            login.m_nSeqID = 1;
            login.m_lstData.Add(vmg);
            login.m_lstData.Add(wall);
            login.m_lstData.Add(decoder);
            Console.WriteLine("[Host] login to gateway {0}:{1}", args[0], args[1]);
            man.Request(ref login);
            if (!input.m_hResponse.WaitOne(10000))
            {
                Console.WriteLine("[Host] no login reply");
                return 1;
            }

            // 월모드 알림은 다음 요청의 응답보다 먼저 옴
            SetWallMode(man, input, wall, 2);

            RequestObj play = new RequestObj(REQ_TYPE.VMG_SET_MON_PLAY);
            play.m_nSubCommand = SUB_REQ_TYPE.TileSnap;
            play.m_nSeqID = 3;
            VmgCameraItem camera = new VmgCameraItem();
            camera.m_WallUuid = wall.Uuid;
            camera.m_CameraItem.m_CameraUuid = Guid.NewGuid();
            play.m_lstData.Add(camera);
            man.Request(ref play);
            input.m_hResponse.WaitOne(5000);

            uint nSeqID = 4;
            // stay: 로그인 상태로 남아, Enter마다 월모드 요청을 다시 보냄
            if (args.Length > 2 && args[2] == "stay")
            {
                Console.WriteLine("[Host] logged in: Enter sets the wall mode again, q logs out");
                string strLine;
                while ((strLine = Console.ReadLine()) != null && strLine != "q")
                    SetWallMode(man, input, wall, nSeqID++);
            }

            RequestObj logout = new RequestObj(REQ_TYPE.ADD_OBJECT);
            logout.m_nSubCommand = SUB_REQ_TYPE.SYSTEM_LOGIN_OUTGOING;
            logout.m_nSeqID = nSeqID;
            man.Request(ref logout);
            man.StopService();
            return 0;
        }

        static void SetWallMode(VmgCtrlMan man, HostInput input, VideoWall wall, uint nSeqID)
        {
            RequestObj wallMode = new RequestObj(REQ_TYPE.VMG_SET_WALL_MODE);
            wallMode.m_nSubCommand = SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL;
            wallMode.m_nSeqID = nSeqID;
            WallInfo wallInfo = new WallInfo();
            wallInfo.m_WallUuid = wall.Uuid;
            wallInfo.m_nWallMode = 2;
            wallMode.m_lstData.Add(wallInfo);
            int nResult = man.Request(ref wallMode);
            if (nResult != Result.OK)
                Console.WriteLine("[Host] wall mode request seq={0} not sent: {1}", nSeqID, nResult);
            else
                input.m_hResponse.WaitOne(5000);
        }
    }
}
