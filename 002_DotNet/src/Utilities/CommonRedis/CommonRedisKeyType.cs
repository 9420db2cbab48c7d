/*
 * Lists the Redis value kinds a cache key can hold; None is 0 and so is the enum's default value.
 */
using System;
using System.Collections.Generic;

namespace DotNet.Utilities.CommonRedis
{
    /// <summary>
    /// 缓存类型
    /// </summary>
    public enum CommonRedisKeyType
    {
        None = 0,
        String = 1,
        List = 2,
        Set = 3,
        SortedSet = 4,
        Hash = 5
    }
}
