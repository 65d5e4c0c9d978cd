namespace AssemblyCSharp
{
    // The BackgroundWorker delegates DoWorkEventHandler and RunWorkerCompletedEventHandler are .NET's
    // own (System.ComponentModel), which the worker's events take; the files that use them import it.
}
