namespace AssemblyCSharp
{
    /// <summary>
    /// Declared in AssemblyCSharp, so inside that namespace these names take precedence over
    /// same-named delegates imported with using System.ComponentModel.
    /// </summary>
    public delegate void DoWorkEventHandler(object sender, DoWorkEventArgs e);

    public delegate void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);
}
