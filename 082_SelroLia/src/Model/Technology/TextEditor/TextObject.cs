using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Classes;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.TextEditor
{
#if OLDER_TEXT_OBJECTS
    /// <summary>
    /// Объект компонованного текста: шага, операции, файла и так далее
    /// </summary>
    public interface TextObject
    {
        /// <summary>
        ///  Текст объекта текста
        /// </summary>
        string Text { get; }
        
        /// <summary>
        /// Все дочерние объекты текста
        /// </summary>
        IEnumerable<TextObjectBase> TextObjects { get; }

        /// <summary>
        /// Метод для посещения объекта текста посетителем для формирования форматированного текста для вывода куда-либо
        /// </summary>
        /// <param name="visitor"></param>
        void Accept(IMarkdownObjectsVisitor visitor);
    }

    /// <summary>
    /// Основа для любого компонуемого объекта текста: все параметры - обязательные, все ВТД должны быть заполенены, ссылки валидны и так далее
    /// </summary>
    [Serializable]
    public abstract class TextObjectBase : TextObject
    {
        /// <summary>
        /// словарь псевдовариантов таблиц и альтернативных реализаций расчетов элементов текста, который выбирается в настройках программы
        /// </summary>
        public Dictionary<ParameterTextObject, List<TextObjectBase>> OptionalTables = new Dictionary<ParameterTextObject, List<TextObjectBase>>();

        /// <summary>
        /// Текст объекта текста
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Значение объекта текста
        /// </summary>
        public string Value { get; set; }
        
        /// <summary>
        /// Длина текущего компонованного текстового элемента.
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// Объекта текста. Вид выбирается исходя из переданных параметров конструктора.
        /// </summary>
        public TextObjectType ObjectType { get; protected set; }

        /// <summary>
        /// Дочерние объекты текста: для компонованного текста - параграфы и так далее, для параграфа - слова, таблицы, 
        /// изображения и так далее, для таблицы колонки, ячейки и так далее
        /// </summary>
        public IEnumerable<TextObjectBase> TextObjects
        {
            get
            {
                return _textObjects;
            }
        }

        protected List<TextObjectBase> _textObjects = new List<TextObjectBase>();
        
        public void Clear()
        {
            Text = String.Empty;
            _textObjects.Clear();
            Length = 0;
        }

        /// <summary>
        /// Добавляет дочерний объект текста
        /// </summary>
        /// <param name="textObject"></param>
        public virtual void Add(TextObjectBase textObject)
        {
            // The type of a container is fixed by its first child of a type other than None. Later
            // children do not change it.
            _textObjects.Add(textObject);

            // если первый добавленный объект - не нулевой - то родительский становится подобным ему
            // то есть стоинт подразумевать, что параграф - только текст. таблица только таблицы и так далее
            // после этого здесь добавленные объекты - только такого типа
            if (ObjectType == TextObjectType.None && 
                textObject.ObjectType != TextObjectType.None)
            {
                ObjectType = textObject.ObjectType;
            }
        }

        public abstract void Accept(IMarkdownObjectsVisitor visitor);
    }
#endif

    /// <summary>
    /// Тип объекта текста: для таблиц и параграфов, например
    /// </summary>
    public enum TextObjectType: int
    {
        None,
        Text,
        Table,
        Image,
        Paragraph,
        Column,
        Formula
    }
    
    /// <summary>
    /// Параметр в тексте
    /// </summary>
    [Serializable]
    public sealed class ParameterTextObject : TextObjectBase
    {
        /// <summary>
        /// Имя параметра
        /// </summary>
        public string Name { get; set; }

        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    public class OptionalTextObject : TextObjectBase
    {
        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    public class ColumnTextObject : TextObjectBase
    {
        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

#if OLDER_TEXT_OBJECTS
    /// <summary>
    /// Слово - просто текст
    /// </summary>
    [Serializable]
    public class WordTextObject : TextObjectBase
    {
        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
#endif

    /// <summary>
    /// Слово для переноса новой строки
    /// </summary>
    [Serializable]
    public sealed class NewLineTextObject : WordTextObject
    {
        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Гипер ссылка
    /// </summary>
    [Serializable]
    public sealed class HyperLinkTextObject : TextObjectBase
    {
        /// <summary>
        /// Полный текст в HTML гипер-ссылки со всеми необходимыми тегами
        /// </summary>
        public string FullText { get; set; }
        
        /// <summary>
        /// Ссылка в виде текста
        /// </summary>
        public string Link { get; set; }

        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Картинка в формате base64
    /// </summary>
    public sealed class ImageTextObject : TextObjectBase
    {
        /// <summary>
        /// Имя картинки
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Кодированный в base64 текст изображения
        /// </summary>
        public string FullText { get; set; }

        /// <summary>
        /// Расширение файла с картинкой у изображения
        /// </summary>
        public string Extension { get; set; }


        /// <summary>
        /// The length is restored after Add, so adding children does not change an image's length.
        /// </summary>
        public override void Add(TextObjectBase textObject)
        {
            var temp = Length;
            base.Add(textObject);
            Length = temp;
        }

        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

#if OLDER_TEXT_OBJECTS
    [Serializable]
    public class SpecialTableTextObject : TextObjectBase
    {
        /// <summary>
        /// Максимальная высота первого столбца. нужна для определения высоты таблицы в целом
        /// </summary>
        public int MaxHeight { get; set; }

        /// <summary>
        /// Ширина первого столбца таблицы
        /// </summary>
        public int FirstColumnWidth { get; set; }

        /// <summary>
        /// Ширина второго столбца таблицы
        /// </summary>
        public int SecondColumnWidth { get; set; }

        /// <summary>
        /// Начальные Y координаты строк первого столбца
        /// </summary>
        public int FirstColumnFirstItemY { get; set; }

        /// <summary>
        /// Начальные Y координаты строк второго столбца
        /// </summary>
        public int SecondColumnFirstItemY { get; set; }

        /// <summary>
        /// Конечные Y координаты строк первого столбца
        /// </summary>
        public int FirstColumnLastItemY { get; set; }

        /// <summary>
        /// Конечные Y координаты строк второго столбца
        /// </summary>
        public int SecondColumnLastItemY { get; set; }

        /// <summary>
        /// Текущая выбранная высота строки
        /// </summary>
        public int SelectedRowHeight { get; set; }

        /// <summary>
        /// Текущая выбранная колонка
        /// </summary>
        public int SelectedColumn { get; set; }

        /// <summary>
        /// Максимальная высота строки в таблице
        /// </summary>
        public int MaxRowHeight { get; set; }

        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Таблица: следует помнить, что в оригинальном синтаксисе разметки Markdown таблица состоит из столбцов и строк, и не предполагается ячеек.
    /// Из-за этого данная реализация объектной модели таблицы пишется с опорой на особенности конкретного проекта
    /// </summary>
    [Serializable]
    public class TableTextObject : TextObjectBase
    {
        /// <summary>
        /// Код таблицы в HTML и дочерние элементы таблицы
        /// </summary>
        public string FullText { get; set; }
        /// <summary>
        /// Шаги, дочерние элементы текущей операции
        /// </summary>
        public IEnumerable<ITechnologicalOperationStepTextProvider> Tasks { get; set; }
        /// <summary>
        /// Максимальная высота первого столбца. нужна для определения высоты таблицы в целом
        /// </summary>
        public int MaxHeight { get; set; } = 0;

        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
#endif

    /// <summary>
    /// Формулы
    /// </summary>
    [Serializable]
    public sealed class FormulaObject : TextObjectBase
    {
        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Условные обозначения
    /// </summary>
    [Serializable]
    public class CadSymbolObject : TextObjectBase
    {
        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Параграф: отличается от просто встреченного текста тем, что используется только внутри компонованных текстов, кустов и так далее
    /// и может быть либо и.о. шага. либо переходом на другую страницу содержимого документа
    /// </summary>
    [Serializable]
    public sealed class ParagraphTextObject : TextObjectBase
    {
        /// <summary>
        /// Нужно ли продолжить предыдущий параграф
        /// </summary>
        public bool ContinuePreviousParagraph { get; set; }

        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
