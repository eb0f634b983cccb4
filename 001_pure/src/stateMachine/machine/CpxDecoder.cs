/*
 * Turns serialized bytes into CpxController definitions. The data holds two child blocks: first a
 * string pool read as consecutive strings, then the controller data, which ReadByte decodes with
 * that pool. DecodeGroup reads many controllers keyed by id, while DecodeSingle treats the second
 * block as exactly one controller.
 */
using pure.database.tree;
using pure.utils.memory;
using System;
using System.Collections.Generic;

namespace pure.stateMachine.machine
{
    public static class CpxDecoder
    {
        public static Dictionary<string, CpxController> DecodeGroup(byte[] bytes)
        {
            var r = new Dictionary<string, CpxController>();
            using (var recycle = default(RecycleListVO<string>))
            {
                var stringpool = recycle.list;
                refactor.serialize.IByteReader reader = new refactor.serialize.ByteReader(bytes);
                var subReader = reader.ReadChild();
                // Strings go into the pool in read order until the block is used up, and the same
                // pool is handed to every controller read afterwards.
                while (subReader.byteAvailable > 0)
                {
                    stringpool.Add(subReader.ReadString());
                }
                var provider = reader.ReadChild();
                while (provider.byteAvailable > 0)
                {
                    var controllerBytes = provider.ReadChild();
                    var controller = new CpxController();
                    try
                    {
                        controller.ReadByte(controllerBytes, stringpool);
                    }
                    catch (Exception e)
                    {
                        // Any decode failure is rethrown with the controller id, keeping the
                        // original exception as the inner exception.
                        throw new Exception(string.Format("{0} parse error", controller.id), e);
                    }

                    // Two controllers with the same id make the whole group fail, instead of one
                    // replacing the other.
                    if (r.ContainsKey(controller.id))
                    {
                        throw new Exception(string.Format("{0} is conflict", controller.id));
                    }

                    r.Add(controller.id, controller);
                }
            }
            return r;
        }

        public static CpxController DecodeSingle(byte[] bytes)
        {
            using (var recycle = default(RecycleListVO<string>))
            {
                var stringpool = recycle.list;
                refactor.serialize.IByteReader reader = new refactor.serialize.ByteReader(bytes);
                var subReader = reader.ReadChild();
                while (subReader.byteAvailable > 0)
                {
                    stringpool.Add(subReader.ReadString());
                }
                var provider = reader.ReadChild();
                var controller = new CpxController();
                controller.ReadByte(provider, stringpool);
                return controller;
            }
        }
    }
}
