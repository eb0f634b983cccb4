/*
 * Creates a RecycleListVO and gives its pooled list out at once through the out parameter.
 */
using System.Collections.Generic;

namespace pure.utils.memory
{
    public static class ClassPool<T>
    {
        public static RecycleListVO<T> AllocRecycleListVO(out List<T> list)
        {
            var vo = new RecycleListVO<T>();
            list = vo.list;
            return vo;
        }
    }
}
