namespace H
{
	public class ResultNotifier
	{
		public static void D()
		{
		}

		public static void E()
		{
		}
	}
}
