/*
 * Prompts the user in the active CAD drawing to pick points or entities, then reads back one
 * value: a distance, a text height, a style name, a width factor, a colour as a hex string, or a
 * 2D offset. Each public method gets the editor from the active document and throws if no document
 * is open. When a prompt status isn't OK, the method returns a fallback value: 0, 1, null or the
 * origin. Entity properties are read inside a transaction that opens the object for reading.
 */
using System;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Interface;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    // 选点拾取服务。
    public class EntityPicker : IEntityPropertyPick
    {
        private static Editor GetEditor()
        {
            var document = ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (document == null)
            {
                throw new InvalidOperationException("当前没有活动的CAD文档。");
            }

            return document.Editor;
        }

        /// <summary>
        /// Returns the fallback when the value is null, empty or only whitespace; otherwise it
        /// returns the value unchanged.
        /// </summary>
        private static string DefaultIfBlank(string value, string fallback)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            return fallback;
        }

        // 通过两次选点计算距离。
        public float PickDistance(string startPrompt)
        {
            var editor = GetEditor();
            var firstResult = editor.GetPoint(new PromptPointOptions(DefaultIfBlank(startPrompt, "")));
            if (firstResult.Status != PromptStatus.OK)
            {
                return 0f;
            }

            // The second prompt repeats the same text and uses the first point as its base point,
            // so the editor draws a rubber-band line from the first pick.
            var secondOptions = new PromptPointOptions(DefaultIfBlank(startPrompt, ""))
            {
                BasePoint = firstResult.Value,
                UseBasePoint = true
            };

            var secondResult = editor.GetPoint(secondOptions);
            if (secondResult.Status != PromptStatus.OK)
            {
                return 0f;
            }

            // DistanceTo is the Euclidean distance between the two 3D points, narrowed to float.
            // For example, picks at (0,0,0) and (3,4,0) give 5.
            return (float)firstResult.Value.DistanceTo(secondResult.Value);
        }

        // 选取文本 拾取选点
        public float PickTextHeight(string startPrompt)
        {
            var editor = GetEditor();
            var options = new PromptEntityOptions(DefaultIfBlank(startPrompt, ""));
            options.SetRejectMessage("仅支持选择文本(DBText)或多行文本(MText)。\n");
            // Passing true requires an exact type match, so subclasses are rejected too. Picking
            // any other entity shows the reject message instead of returning.
            options.AddAllowedClass(typeof(DBText), true);
            options.AddAllowedClass(typeof(MText), true);

            var result = editor.GetEntity(options);
            if (result.Status != PromptStatus.OK)
            {
                return 0f;
            }

            using (var transaction = editor.Document.Database.TransactionManager.StartTransaction())
            {
                var entity = (Entity)transaction.GetObject(result.ObjectId, OpenMode.ForRead);
                var height = 0f;

                // The allowed classes mean only DBText or MText reaches here. MText reports its
                // character height through TextHeight rather than Height.
                if (entity is DBText text)
                {
                    height = (float)text.Height;
                }
                else if (entity is MText mText)
                {
                    height = (float)mText.TextHeight;
                }

                transaction.Commit();
                return height;
            }
        }

        // 选取线条 拾取选点
        public string PickRGBColor(string startPrompt)
        {
            var editor = GetEditor();
            var options = new PromptEntityOptions(DefaultIfBlank(startPrompt, ""));
            var result = editor.GetEntity(options);
            if (result.Status != PromptStatus.OK)
            {
                return null;
            }

            using (var transaction = editor.Document.Database.TransactionManager.StartTransaction())
            {
                var entity = (Entity)transaction.GetObject(result.ObjectId, OpenMode.ForRead);
                var entityColor = entity.Color;
                System.Drawing.Color color;

                // 显式颜色直接使用，其余（如ByLayer）回溯图层颜色。
                if (entityColor.ColorMethod == ColorMethod.ByAci
                    || entityColor.ColorMethod == ColorMethod.ByColor)
                {
                    // For explicit ACI or true colours, ColorValue already holds the RGB value
                    // that is shown.
                    color = entityColor.ColorValue;
                }
                else
                {
                    color = GetLayerColor(entity);
                }

                transaction.Commit();

                // Builds an upper-case, culture-invariant "#RRGGBB" string and drops alpha. For
                // example, R=255, G=128, B=0 gives "#FF8000".
                return "#" +
                    color.R.ToString("X2", System.Globalization.CultureInfo.InvariantCulture) +
                    color.G.ToString("X2", System.Globalization.CultureInfo.InvariantCulture) +
                    color.B.ToString("X2", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Looks up the entity's layer by name in the layer table inside its own transaction and
        /// returns that layer's colour. If the layer isn't found or any step throws, it returns
        /// opaque black (255, 0, 0, 0).
        /// </summary>
        private static System.Drawing.Color GetLayerColor(Entity entity)
        {
            var database = entity.Database;
            using (var transaction = database.TransactionManager.StartTransaction())
            {
                try
                {
                    var layerTable = (LayerTable)transaction.GetObject(database.LayerTableId, OpenMode.ForRead);
                    if (layerTable.Has(entity.Layer))
                    {
                        var layerId = layerTable[entity.Layer];
                        var layerColor = ((LayerTableRecord)transaction.GetObject(layerId, OpenMode.ForRead)).Color;
                        if (layerColor != null)
                        {
                            return layerColor.ColorValue;
                        }
                    }
                }
                catch
                {
                }

                transaction.Commit();
            }

            return System.Drawing.Color.FromArgb(255, 0, 0, 0);
        }

        public string PickTextStyle(string startPrompt)
        {
            var editor = GetEditor();
            var options = new PromptEntityOptions(DefaultIfBlank(startPrompt, ""));
            options.SetRejectMessage("仅支持选择文本(DBText)或多行文本(MText)。\n");
            options.AddAllowedClass(typeof(DBText), true);
            options.AddAllowedClass(typeof(MText), true);

            var result = editor.GetEntity(options);
            if (result.Status != PromptStatus.OK)
            {
                return null;
            }

            using (var transaction = editor.Document.Database.TransactionManager.StartTransaction())
            {
                var entity = (Entity)transaction.GetObject(result.ObjectId, OpenMode.ForRead);
                string styleName = null;

                if (entity is DBText text)
                {
                    styleName = text.TextStyleName;
                }
                else if (entity is MText mText)
                {
                    styleName = mText.TextStyleName;
                }

                transaction.Commit();
                return styleName;
            }
        }

        public float PickTextScaleFactor(string startPrompt)
        {
            var editor = GetEditor();
            var options = new PromptEntityOptions(DefaultIfBlank(startPrompt, ""));
            options.SetRejectMessage("仅支持选择文本(DBText)。\n");
            options.AddAllowedClass(typeof(DBText), true);

            var result = editor.GetEntity(options);
            if (result.Status != PromptStatus.OK)
            {
                // A cancelled pick returns 1, the neutral width factor, rather than 0.
                return 1f;
            }

            using (var transaction = editor.Document.Database.TransactionManager.StartTransaction())
            {
                // The direct cast holds because only exact DBText entities can pass the prompt
                // filter.
                var text = (DBText)transaction.GetObject(result.ObjectId, OpenMode.ForRead);
                var widthFactor = (float)text.WidthFactor;
                transaction.Commit();
                return widthFactor;
            }
        }

        public Core_Point2d PickOffsetPoint(string startPrompt)
        {
            var editor = GetEditor();
            var firstResult = editor.GetPoint(new PromptPointOptions(DefaultIfBlank(startPrompt, "")));
            if (firstResult.Status != PromptStatus.OK)
            {
                return new Core_Point2d(0, 0);
            }

            var secondOptions = new PromptPointOptions(DefaultIfBlank(startPrompt, ""))
            {
                BasePoint = firstResult.Value,
                UseBasePoint = true
            };

            var secondResult = editor.GetPoint(secondOptions);
            if (secondResult.Status != PromptStatus.OK)
            {
                return new Core_Point2d(0, 0);
            }

            // Subtracting the points gives a 3D vector; only X and Y are kept. For example, (10,5)
            // then (13,9) gives an offset of (3,4).
            var offset = secondResult.Value - firstResult.Value;

            return new Core_Point2d(offset.X, offset.Y);
        }
    }
}
