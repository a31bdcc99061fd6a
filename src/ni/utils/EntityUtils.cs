using System;
using System.Collections.Generic;
using Application;
using EditorEvents;
using Game;

namespace ni.utils
{
    public static class EntityUtils
    {
    }
}
