using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry
{
    /// <summary>
    /// Índice parede → cômodos a partir dos limites dos cômodos na vista.
    ///
    /// Duas paredes compartilham um cômodo quando ambas aparecem entre os trechos de
    /// limite do mesmo cômodo.
    /// </summary>
    public class RoomBoundaryIndex : IRoomLink
    {
        // id da parede -> ids dos cômodos que ela delimita
        private readonly Dictionary<long, HashSet<long>> _roomsByWall =
            new Dictionary<long, HashSet<long>>();

        public bool IsEmpty => _roomsByWall.Count == 0;

        public int WallCount => _roomsByWall.Count;

        /// <summary>
        /// Varre todos os cômodos da vista. Se a coleta dos cômodos falhar, volta um índice
        /// vazio; cômodo cujos limites não se leem fica de fora.
        /// </summary>
        public static RoomBoundaryIndex Build(Document doc, View view)
        {
            // Null document or view gives an empty index.
            var indice = new RoomBoundaryIndex();
            if (doc == null || view == null)
                return indice;

            // Limites na face de acabamento das paredes.
            var opcoes = new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
            };

            System.Collections.Generic.IEnumerable<Element> comodos;
            try
            {
                // The collector is scoped to the view, so only rooms visible in it are indexed.
                comodos = new FilteredElementCollector(doc, view.Id)
                    .OfCategory(BuiltInCategory.OST_Rooms)
                    .WhereElementIsNotElementType()
                    .ToElements();
            }
            catch (Exception)
            {
                return indice; // vista sem leitura de cômodo → índice vazio
            }

            foreach (var comodo in comodos)
            {
                if (!(comodo is SpatialElement espaco))
                    continue;

                // The try is per room, so a failing room does not stop the others. Walls added
                // before the exception stay in the index.
                try
                {
                    System.Collections.Generic.IList<System.Collections.Generic.IList<BoundarySegment>> loops =
                        espaco.GetBoundarySegments(opcoes);
                    if (loops == null)
                        continue;

                    foreach (var loop in loops)
                    {
                        if (loop == null)
                            continue;

                        foreach (var trecho in loop)
                        {
                            var idLimite = trecho?.ElementId;
                            if (idLimite == null || idLimite == ElementId.InvalidElementId)
                                continue;                          // trecho sem elemento

                            // Boundary elements that are not walls are left out of the index.
                            if (!(doc.GetElement(idLimite) is Wall))
                                continue;                          // só paredes entram no índice

                            long wallId = idLimite.Value;
                            if (!indice._roomsByWall.TryGetValue(wallId, out var conjunto))
                            {
                                conjunto = new HashSet<long>();
                                indice._roomsByWall[wallId] = conjunto;
                            }
                            // A HashSet keeps a room once even when a wall bounds it in several
                            // segments or loops.
                            conjunto.Add(espaco.Id.Value);
                        }
                    }
                }
                catch (Exception)
                {
                    // limite ilegível: o restante deste cômodo fica de fora
                }
            }

            return indice;
        }

        /// <summary>
        /// Duas paredes delimitam o mesmo cômodo se compartilham um cômodo no índice.
        /// Parede fora do índice nunca casa.
        /// </summary>
        public bool ShareRoom(long wallIdA, long wallIdB)
        {
            // A wall paired with itself matches whenever it bounds any room.
            if (!_roomsByWall.TryGetValue(wallIdA, out var a))
                return false;
            if (!_roomsByWall.TryGetValue(wallIdB, out var b))
                return false;

            // The cost follows the number of rooms bounded by wall A.
            foreach (var id in a)
                if (b.Contains(id))
                    return true;

            return false;
        }
    }
}
