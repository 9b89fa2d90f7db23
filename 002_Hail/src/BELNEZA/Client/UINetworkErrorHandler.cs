/*
 * Holds a static Display method that takes a ResponseError and returns nothing.
 */
using UnityEngine;

namespace BELNEZA.Client
{
    public class UINetworkErrorHandler
    {
        public static void Display(ResponseError error)
        {

        }
    }
}
