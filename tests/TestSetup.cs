using Xunit;

// The Windows Forms tests share one display and the static state of the controls.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
