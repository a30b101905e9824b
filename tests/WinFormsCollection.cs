using Xunit;

/// <summary>
/// Tests that touch WinForms share one display, so they run one at a time.
/// </summary>
[CollectionDefinition("WinForms", DisableParallelization = true)]
public class WinFormsCollection
{
}
