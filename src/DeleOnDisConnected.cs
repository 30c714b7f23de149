namespace DllVmgCtrlMan
{
    //이벤트 핸들러 정의
    internal delegate void DeleOnDisConnected(NetworkLib.BaseSession session);
}
