namespace core.util { public class BusyMillisecondsTimer { public event System.EventHandler Elapsed; public System.TimeSpan interval {get;set;} public void start(){} public void Stop(){} } }
