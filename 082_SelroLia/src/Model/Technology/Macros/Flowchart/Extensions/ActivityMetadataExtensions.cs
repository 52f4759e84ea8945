using System;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.Model.Technology.Macros.Flowchart.Extensions
{
    /// <summary>
    /// Определяет методы расширения, используемые новыми активностями макроса для работы с метаданными в логическом представлении алгоритма.
    /// </summary>
    public static class ActivityMetadataExtensions
    {
        /// <summary>
        /// Проверяет на корректность хотя бы одну переменную в методе <see cref="ActivityMetadata.SetArgumentsCollection"/>.
        /// </summary>
        /// <param name="metadata">Метаданные, в которых необходимо проверить переменную.</param>
        /// <param name="argument">Проверяемый аргумент текущей активности.</param>
        /// <param name="defaultType">Тип аксессора, для отображения.</param>
        /// <param name="variableCaption">Отображаемое имя проверяемого аргумента текущей активности.</param>
        /// <returns>Информацию о проверяемом аргументе.</returns>
        /// <exception cref="ArgumentNullException" accessor="get">
        /// <para><paramref name="metadata"/> — <see langword="null"/>.</para>
        /// <para>— или —</para>
        /// <para><paramref name="argument"/> — <see langword="null"/>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="metadata"/> не является метаданными для объявления параметра в логическом представлении алгоритма макроса.</para>
        /// <para>— или —</para>
        /// <para>Переменная не объявлена в коллекции объявленных переменных в текущей инструкции.</para>
        /// </exception>
        public static VariableInfo VerifyAccessorVariable(this ActivityMetadata metadata, InArgument<string> argument, TechnologicalDefaultSupportedType defaultType, string variableCaption = null)
        {
            // When no caption is given, the display name of the accessor type is used, so
            // validation messages still name what the argument should hold. The predicate accepts
            // a variable only if its type maps back to exactly the requested default type.
            return metadata.VerifyVariable(
                argument, variableCaption ?? TechnologyAccessorManager.GetDefaultTypeName(defaultType),
                variableType => TechnologyAccessorManager.GetDefaultSupportedType(variableType) == defaultType);
        }

        /// <summary>
        /// Проверяет на корректность хотя бы одну переменную в методе <see cref="NativeActivityMetadata.SetArgumentsCollection"/>.
        /// </summary>
        /// <param name="metadata">Метаданные, в которых необходимо проверить переменную.</param>
        /// <param name="argument">Проверяемый аргумент текущей активности.</param>
        /// <param name="defaultType">Тип аксессора, для отображения.</param>
        /// <param name="variableCaption">Отображаемое имя проверяемого аргумента текущей активности.</param>
        /// <returns>Информацию о проверяемом аргументе.</returns>
        /// <exception cref="ArgumentNullException" accessor="get">
        /// <para><paramref name="metadata"/> — <see langword="null"/>.</para>
        /// <para>— или —</para>
        /// <para><paramref name="argument"/> — <see langword="null"/>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="metadata"/> не является метаданными для объявления параметра в логическом представлении алгоритма макроса.</para>
        /// <para>— или —</para>
        /// <para>Переменная не объявлена в коллекции объявленных переменных в текущей инструкции.</para>
        /// </exception>
        public static VariableInfo VerifyAccessorVariable(this NativeActivityMetadata metadata, InArgument<string> argument, TechnologicalDefaultSupportedType defaultType, string variableCaption = null)
        {
            // Same rule as the ActivityMetadata overload: the caption falls back to the type's
            // display name, and only variables whose type maps to the requested default type pass.
            return metadata.VerifyVariable(
                argument, variableCaption ?? TechnologyAccessorManager.GetDefaultTypeName(defaultType),
                variableType => TechnologyAccessorManager.GetDefaultSupportedType(variableType) == defaultType);
        }

        /// <summary>
        /// Проверяет на корректность хотя бы одну переменную в методе <see cref="CodeActivityMetadata.SetArgumentsCollection"/>.
        /// </summary>
        /// <param name="metadata">Метаданные, в которых необходимо проверить переменную.</param>
        /// <param name="argument">Проверяемый аргумент текущей активности.</param>
        /// <param name="defaultType">Тип аксессора, для отображения.</param>
        /// <param name="variableCaption">Отображаемое имя проверяемого аргумента текущей активности.</param>
        /// <returns>Информацию о проверяемом аргументе.</returns>
        /// <exception cref="ArgumentNullException" accessor="get">
        /// <para><paramref name="metadata"/> — <see langword="null"/>.</para>
        /// <para>— или —</para>
        /// <para><paramref name="argument"/> — <see langword="null"/>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="metadata"/> не является метаданными для объявления параметра в логическом представлении алгоритма макроса.</para>
        /// <para>— или —</para>
        /// <para>Переменная не объявлена в коллекции объявленных переменных в текущей инструкции.</para>
        /// </exception>
        public static VariableInfo VerifyAccessorVariable(this CodeActivityMetadata metadata, InArgument<string> argument, TechnologicalDefaultSupportedType defaultType, string variableCaption = null)
        {
            // Same rule as the other overloads, for code activities: caption falls back to the
            // type's display name and the variable type must map to the requested default type.
            return metadata.VerifyVariable(
                argument, variableCaption ?? TechnologyAccessorManager.GetDefaultTypeName(defaultType),
                variableType => TechnologyAccessorManager.GetDefaultSupportedType(variableType) == defaultType);
        }
    }
}
