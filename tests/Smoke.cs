using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
public class Smoke { [Fact] public void Runs() { } }
