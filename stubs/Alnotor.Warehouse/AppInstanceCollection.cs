/*
 * Stand-in for the collection of app instances that AppsManager.GetAppInstances returns (see
 * AppsManager.cs).
 */
using System.Collections.Generic;
using Alnotor.Infrastructure;

namespace Alnotor.Collections
{
    public class AppInstanceCollection : List<AppInstance>
    {
    }
}
