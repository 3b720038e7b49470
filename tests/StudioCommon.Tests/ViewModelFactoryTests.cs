/*
 * Tests how a factory builds the design properties view model for an activity type. A metadata
 * service entry, naming a view model type by full name, wins over the ViewModelClass attribute. An
 * open generic view model is closed with the activity's type arguments, and an activity with
 * neither falls back to a default. A constructor that throws yields an initialization-failed view
 * model and one logger report. Also checks that an unknown type name is refused and how C# and
 * Visual Basic variable names are built from display names.
 */
using System.Activities.DesignViewModels;
using System.Activities.ViewModels;
using System.Reflection;
using UiPath.ActivitiesMetadata;
using UiPath.StudioWeb.Blazor.ViewModels;
using UiPath.StudioWeb.StudioCommon;

namespace StudioCommon.Tests;

public class ViewModelFactoryTests
{
    private sealed class Services : IDesignerServiceManager;

    /// <summary>
    /// Answers only for types in the dictionary; for any other type it returns false with null
    /// info, so the attribute decides.
    /// </summary>
    private sealed class MetadataService(Dictionary<Type, string> viewModels) : IActivityMetadataService
    {
        public bool TryGetActivityInfo(Type activityType, out ActivityInfo activityInfo)
        {
            activityInfo = viewModels.TryGetValue(activityType, out var name) ? new ActivityInfo { ViewModelType = name } : null;
            return activityInfo != null;
        }
    }

    /// <summary>
    /// Keeps every reported exception so the test can require none on success and exactly one for
    /// the broken activity.
    /// </summary>
    private sealed class Logger : IStudioCommonLogger
    {
        public List<(Type Type, string Operation, Exception Exception)> Tracked { get; } = [];

        public void TrackException(Type type, string operation, Exception exception) => Tracked.Add((type, operation, exception));
    }

    public class PlainViewModel(IDesignerServiceManager services) : DefaultDesignPropertiesViewModel(services)
    {
        public IDesignerServiceManager Services => services;
    }

    public class OtherViewModel(IDesignerServiceManager services) : DefaultDesignPropertiesViewModel(services);

    public class GenericViewModel<T>(IDesignerServiceManager services) : DefaultDesignPropertiesViewModel(services);

    /// <summary>
    /// The throwing constructor drives the failure path; the test expects this exception as the
    /// inner exception of the one the factory reports.
    /// </summary>
    public class ThrowingViewModel : DefaultDesignPropertiesViewModel
    {
        public ThrowingViewModel(IDesignerServiceManager services) : base(services) => throw new InvalidOperationException("broken");
    }

    [ViewModelClass(typeof(PlainViewModel))]
    public class PlainActivity;

    /// <summary>
    /// Carries the same attribute as PlainActivity; only its metadata entry makes it resolve to
    /// OtherViewModel.
    /// </summary>
    [ViewModelClass(typeof(PlainViewModel))]
    public class RemappedActivity;

    /// <summary>
    /// Open generic: for GenericActivity&lt;int&gt; the expected result is
    /// GenericViewModel&lt;int&gt;.
    /// </summary>
    [ViewModelClass(typeof(GenericViewModel<>))]
    public class GenericActivity<T>;

    [ViewModelClass(typeof(ThrowingViewModel))]
    public class BrokenActivity;

    /// <summary>
    /// No attribute and no metadata entry, so the plain default view model is expected.
    /// </summary>
    public class BareActivity;

    [Fact]
    public void CreateDesignPropertiesViewModel_PicksTheViewModelOfTheActivity()
    {
        var services = new Services();
        var logger = new Logger();
        var metadata = new MetadataService(new() { [typeof(RemappedActivity)] = typeof(OtherViewModel).FullName! });
        var factory = new ViewModelFactory(new ViewModelTypeResolver(metadata), logger);

        var plain = Assert.IsType<PlainViewModel>(factory.CreateDesignPropertiesViewModel(typeof(PlainActivity), services));
        Assert.Same(services, plain.Services);
        Assert.IsType<OtherViewModel>(factory.CreateDesignPropertiesViewModel(typeof(RemappedActivity), services));
        Assert.IsType<GenericViewModel<int>>(factory.CreateDesignPropertiesViewModel(typeof(GenericActivity<int>), services));
        Assert.IsType<DefaultDesignPropertiesViewModel>(factory.CreateDesignPropertiesViewModel(typeof(BareActivity), services));
        Assert.Empty(logger.Tracked);

        var failed = Assert.IsType<InitializationFailedViewModel>(factory.CreateDesignPropertiesViewModel(typeof(BrokenActivity), services));
        Assert.Equal("The properties view model of this activity could not be created.", failed.Message);
        Assert.Equal("broken", failed.Exception.InnerException!.Message);
        // The logged exception is the same one held by the failed view model, tagged with the view
        // model type and "constructor".
        Assert.Equal((typeof(ThrowingViewModel), "constructor", failed.Exception), Assert.Single(logger.Tracked));
    }

    [Fact]
    public void ActivityHelpersGetType_RefusesAnUnknownName()
    {
        Assert.Throws<ArgumentException>(() => ActivityHelpers.GetType("No.Such.Type", Assembly.GetExecutingAssembly()));
    }

    [Fact]
    public void GenerateName_MakesAFreeIdentifierOfTheDisplayName()
    {
        string CSharp(string displayName, string hint = null, params string[] taken) =>
            MappingVariableNamingHelpers.GenerateCSharpName(new DesignProperty { DisplayName = displayName, VariableNameHint = hint }, [.. taken]);
        string VisualBasic(string displayName) =>
            MappingVariableNamingHelpers.GenerateVisualBasicName(new DesignProperty { DisplayName = displayName }, []);

        // A hint is returned unchanged, space included.
        Assert.Equal("my hint", CSharp("Output (File)", "my hint"));
        // Parentheses are dropped and the words joined in camel case with a lowercase start.
        Assert.Equal("outputFile", CSharp("Output (File)"));
        // "int" is a C# keyword and "integer" a Visual Basic one, so each gets a leading
        // underscore only in its own language.
        Assert.Equal(("_int", "int"), (CSharp("Int"), VisualBasic("Int")));
        Assert.Equal(("integer", "_integer"), (CSharp("Integer"), VisualBasic("Integer")));
        // A leading digit is prefixed with an underscore.
        Assert.Equal("_1st", CSharp("1st"));
        // With no letters left, the fallback name "outputVariable" is used.
        Assert.Equal("outputVariable", CSharp("(?)"));
        // "result" and "result_1" are taken, so the first free suffix is 2.
        Assert.Equal("result_2", CSharp("Result", null, "result", "result_1"));
    }
}
