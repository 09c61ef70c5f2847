using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hotel_Danger
{
    public class MovingSprite
    {
        public Texture2D Image;
        public Vector2 Start;
        public Vector2 Finish;
        public Vector2 Final;
        public Color Colour = Color.White;

        //0 still, 1 flying to the middle, 2 waiting there, 3 flying to Final
        public int Stage;

        //Frame counts at 60 frames a second
        public float Counter;
        public float Counter_Max = 30;
        public float Wait_Timer;
        public float Wait_Timer_Max = 60;
        public float Color_Counter;
        public float Color_Counter_Max = 30;

        public bool Safe;
        public bool Dead;
    }
}
