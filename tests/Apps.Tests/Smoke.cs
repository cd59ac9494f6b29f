using Xunit;
public class Smoke { [Fact] public void Runs() { Assert.Equal(2, (int)IHL7.MessageStatus.Ready); } }
