using System;

namespace Hotel_Danger
{
    public static class MyMath
    {
        //A random whole number from min to max, both included
        public static int GetRandomInteger(int min, int max)
        {
            return Random.Shared.Next(min, max + 1);
        }
    }
}
