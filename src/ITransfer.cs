namespace FensaTro
{
    /// <summary>
    /// One way of sending a firmware file to a device. MainForm creates the one that the device's
    /// UpdateMethod names; the transfer runs on its own thread and reports back to MainForm.
    /// </summary>
    interface ITransfer
    {
        bool IsFileError();
        void Start();
        void Stop();
        void UpdateStatus(string message);
        void Log(string msg);
        void UpdateProgress();
        void Finished();
        string GetLastLocation();
        bool SuccessfulTranser();
        void SetCancelState(bool state);
    }
}
