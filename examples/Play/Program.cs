using System;

namespace Play
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Console.WriteLine("start");
		}
	}
}
