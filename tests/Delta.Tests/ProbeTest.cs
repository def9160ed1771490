using Xunit;
public class ProbeTest { [Fact] public void Runs() { Assert.Equal(1, UnityEngine.ProbeX.One()); } }
