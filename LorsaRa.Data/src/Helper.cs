/*
 * Provides data-layer helpers. AddXMLActivators fills a caller-owned dictionary with one activator
 * per saved type, keyed by that type's ToString name. StoreEnumerable passes a sequence to a
 * writable source one item at a time. The two TryProcessAsync overloads await ProcessAsync on the
 * input and send any exception to the application log, so the returned task never faults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorsaRa.Common;
using LorsaRa.Common.XML;

namespace LorsaRa.Data
{
    public static class Helper
    {
        /// <summary>
        /// Registers the readers of this assembly's saved types, keyed by their type names.
        /// </summary>
        public static void AddXMLActivators(int version, IDictionary<string, IObjectActivator> activators, IDictionary<string, IXmlParser> parsers)
        {
            // The indexer overwrites instead of throwing, so calling this twice, or after other
            // registrations under the same names, replaces those entries rather than failing.
            activators[typeof(Item).ToString()] = new Item.Activator();
            // For a generic type the key is the full closed name, with its type arguments, so each
            // ItemOrigin variant needs its own entry.
            activators[typeof(ItemOrigin<Item, Guid>).ToString()] = new ItemOrigin<Item, Guid>.Activator();
            activators[typeof(ItemOrigin<ItemWithNameDescription, Guid>).ToString()] = new ItemOrigin<ItemWithNameDescription, Guid>.Activator();
            activators[typeof(ItemOrigin<Group, Guid>).ToString()] = new ItemOrigin<Group, Guid>.Activator();
            activators[typeof(ItemOrigin<DataSourceInfo, Guid>).ToString()] = new ItemOrigin<DataSourceInfo, Guid>.Activator();
            activators[typeof(Group).ToString()] = new Group.Activator();
            activators[typeof(Person).ToString()] = new Person.Activator();
            activators[typeof(Company).ToString()] = new Company.Activator();
            activators[typeof(Address).ToString()] = new Address.Activator();
            activators[typeof(Email).ToString()] = new Email.Activator();
            activators[typeof(PhoneNumber).ToString()] = new PhoneNumber.Activator();
            activators[typeof(WebSite).ToString()] = new WebSite.Activator();
            activators[typeof(VATRegistrationNumber).ToString()] = new VATRegistrationNumber.Activator();
            activators[typeof(CompanyRegistrationNumber).ToString()] = new CompanyRegistrationNumber.Activator();
            activators[typeof(ImageAppearance).ToString()] = new ImageAppearance.Activator();
            activators[typeof(Project.Project).ToString()] = new Project.Project.Activator();
            activators[typeof(ResourceValue<string>).ToString()] = new ResourceValue<string>.Activator();
        }

        /// <summary>
        /// Stores every item of the sequence into the data source.
        /// </summary>
        public static void StoreEnumerable(this IDataSourceWritable dataSource, IEnumerable items)
        {
            // Items are stored in sequence order; if Store throws, the loop stops and the items
            // already stored stay stored.
            foreach (var item in items)
                dataSource.Store(item);
        }

        /// <summary>
        /// Runs the function in the background; an exception is logged instead of thrown.
        /// </summary>
        public static async Task TryProcessAsync<Input>(this Input input, Action<Input> function)
        {
            try
            {
                // The catch covers both an exception thrown while starting ProcessAsync and one
                // raised by the awaited task.
                await input.ProcessAsync(function);
            }
            catch (Exception exception)
            {
                ApplicationLog.Instance.AddException(exception);
            }
        }

        /// <summary>
        /// Runs the function in the background; an exception is logged and gives false.
        /// </summary>
        public static async Task<bool> TryProcessAsync<Input>(this Input input, Func<Input, bool> function)
        {
            try
            {
                return await input.ProcessAsync(function);
            }
            catch (Exception exception)
            {
                ApplicationLog.Instance.AddException(exception);
                // A caller gets false both when the function returns false and when it throws, and
                // cannot tell which from the result.
                return false;
            }
        }
    }
}
