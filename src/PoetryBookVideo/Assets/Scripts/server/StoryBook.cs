/*
 * Declares an empty StoryBook class with no fields or methods.
 */
using UnityEngine;


namespace PoetryBookVideo.Assets.Scripts.server
{
    public class StoryBook
    {
    }
}
