// Stand-in for the controller program (not part of this product's code here).
namespace ASM970.Controller
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
        }
    }
}
