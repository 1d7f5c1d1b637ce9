namespace Placeholder { static class Program { static void Main() { } } }
